// Stand-in for LitJsonGT, the game's build of LitJson: JsonMapper hands on to the LitJson package.
namespace LitJsonGT
{
    public static class JsonMapper
    {
        public static T ToObject<T>(string json)
        {
            return LitJson.JsonMapper.ToObject<T>(json);
        }

        public static string ToJson(object obj)
        {
            return LitJson.JsonMapper.ToJson(obj);
        }
    }
}
