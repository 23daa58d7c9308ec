/*
 * Plain data holder for a count and four values stored as object. Java-style getters and setters
 * expose the four values as long.
 */
using UnityEngine;

public class TimerChecker
{

    public int count;
    public object writeServer;
    public object readClient;
    public object writeClient;
    public object readServer;


    public int getCount()
    {
        return count;
    }
    public void setCount(int count)
    {
        this.count = count;
    }
    public long getWriteServer()
    {
        // Unboxes to long. A null field throws NullReferenceException, and one holding another
        // boxed type, such as an int assigned directly, throws InvalidCastException, so set each
        // field through its setter first.
        return (long)writeServer;
    }
    public void setWriteServer(long writeServer)
    {
        this.writeServer = writeServer;
    }
    public long getReadClient()
    {
        return (long)readClient;
    }
    public void setReadClient(long readClient)
    {
        this.readClient = readClient;
    }
    public long getWriteClient()
    {
        return (long)writeClient;
    }
    public void setWriteClient(long writeClient)
    {
        this.writeClient = writeClient;
    }
    public long getReadServer()
    {
        return (long)readServer;
    }
    public void setReadServer(long readServer)
    {
        this.readServer = readServer;
    }

}
