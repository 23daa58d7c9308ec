/*
 * Plain data holder for a reply, with no behaviour; tips starts empty, other reference fields
 * null.
 */
using System.Collections.Generic;
using UnityEngine;

public class Response
{
    public Head head;

    public Texture texture;

    public byte[] bytes;

    public string value;

    public string tips=string.Empty;

    public GameErrorType errorMsg;

    public List<object> args;

    public int tag;

    public string notify;
}
