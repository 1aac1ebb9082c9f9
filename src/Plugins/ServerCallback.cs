/*
 * Pools the records MyWebSocket keeps for each pending request: a timestamp for the 10-second
 * timeout, the callback and the loading flag. The private constructor forces use of Obtain.
 * Release returns the object to a shared, locked queue, and Init overwrites all three fields on
 * reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ServerCallback : IPoolable
{
    public long timestamp;
    public Func<bool, bool> callback;
    public bool loadingVisible;

    private ServerCallback()
    {
    }

    public void Init(long timestamp, Func<bool, bool> callback, bool loadingVisible)
    {
        this.timestamp = timestamp;
        this.callback = callback;
        this.loadingVisible = loadingVisible;
    }
    
	static Queue<ServerCallback> pool = new Queue<ServerCallback>(20);

	public static ServerCallback Obtain ()
	{
		lock (pool)
		{
			if (pool.Count == 0)
			{
				return new ServerCallback();
			}
			else
			{
				return pool.Dequeue();
			}
		}
	}

	public void Release ()
	{
		lock (pool)
		{
			pool.Enqueue(this);
		}
	}
}
