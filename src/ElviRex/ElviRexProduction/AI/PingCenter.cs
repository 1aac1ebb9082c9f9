/*
 * Measures round-trip times to addresses with Unity's Ping. Each address has one PingJob in a
 * static dictionary, and Update advances every job each frame. An active job starts a new ping
 * every 5 seconds and stores the result in time. GetPing starts a job for an unknown address and
 * returns -1 until a result arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PingCenter : MonoSingleton<PingCenter>
{
    static readonly Dictionary<string, PingJob> jobs = new Dictionary<string, PingJob>();

    public bool debugLog;

    void Update()
    {
        var enu = jobs.GetEnumerator();
        while (enu.MoveNext())
        {
            var job = enu.Current.Value;
            job.Update();
        }
    }

    public void StartPing(string address)
    {
        if (!jobs.ContainsKey(address))
        {
            jobs[address] = new PingJob(address);
        }
        // Also reactivates a stopped job. StopPing only clears active, so the job stays in the
        // dictionary and a ping already running is still read.
        jobs[address].active = true;
    }

    public void StopPing(string address)
    {
        if (jobs.ContainsKey(address))
        {
            var job = jobs[address];
            job.active = false;
        }
    }

    public long GetPing(string address)
    {
        if (jobs.ContainsKey(address))
        {
            var job = jobs[address];
            return job.time;
        }
        else
        {
            StartPing(address);
            return -1;
        }
    }
}

class PingJob
{
    public DateTime started;

    Ping ping;

    public bool active=true;
    /// <summary>
    /// Stays -1 until the first ping completes, then holds the last result.
    /// </summary>
    public long time = -1;

    public PingJob(string address)
    {
        this.address = address;
    }

    public string address { get; private set; }

    private void Start()
    {
        Cancel();
        started = DateTime.Now;
        if (MonoSingleton<PingCenter>.Instance.debugLog)
        {
            Debug.LogFormat("ping {0} at {1}", address, started);
        }
        ping = new Ping(address);
    }

    public void Update()
    {
        // started begins at DateTime.MinValue, so an active job's first Update pings at once; each
        // restart cancels any ping still unfinished.
        if (active && (DateTime.Now - started).Ticks > 5*1000*10000)
        {
            Start();
            return;
        }
    
        if (ping != null && ping.isDone)
        {
            time = ping.time;
            Cancel();
        }
    }

    void Cancel()
    {
        if (ping != null)
        {
            ping.DestroyPing();
        }
        ping = null;
    }
}
