/// <summary>
/// Groups a session id, credentials, device id, distance and country, each stored as a string.
/// </summary>
public class LoginPostData
{
public string jsessionId;
public string username;
public string password;
public string deviceId;
public string distance;
public string country;
}
