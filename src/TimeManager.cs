/*
 * Keeps a life-refill countdown that survives restarts by storing two moments in PlayerPrefs, each
 * split into six int keys. Start loads both, then sets networkTime from DateTime.Now, and
 * FixedUpdate advances it from there, so later arithmetic uses this clock rather than re-reading
 * the system time. Callers poll checkNewLife for lives that have come due and
 * getNewLifeTimerString for the countdown, and OnDestroy writes both moments back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    /// <summary>
    /// Must be above zero, since checkNewLife divides by it.
    /// </summary>
    public int newlifeTimeMinutes = 30;

    private float timeToNewLife;
    /// <summary>
    /// Moment saved when the component was last destroyed; year 1900 means nothing was saved.
    /// </summary>
    private DateTime leaveTime;
    private DateTime networkTime;
    /// <summary>
    /// When the next life is due; moved forward by checkNewLife, updateNextLifeTime and
    /// resetNewLifeTimer.
    /// </summary>
    private DateTime newLifeTime;
    Socket socket;
    /// <summary>
    /// Set in Awake; with several instances the last one to wake wins.
    /// </summary>
    public static TimeManager ins;

    void OnDestroy()
    {
        // Saves networkTime as the leave time, then the pending due time.
        saveLeaveTime();
        saveNewLifeTime();
        if(socket != null)
        {
            socket.Close();
        }
    }

    void Awake()
    {
        ins = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        initTime();
        
    }

    public void initTime()
    {
        int leaveTimeYear =  PlayerPrefs.GetInt("LeaveTimeYear", 1900);
        int leaveTimeMonth =  PlayerPrefs.GetInt("LeaveTimeMonth", 1);
        int leaveTimeDay =  PlayerPrefs.GetInt("LeaveTimeDay", 1);
        int leaveTimeHour =  PlayerPrefs.GetInt("LeaveTimeHour", 1);
        int leaveTimeMinute =  PlayerPrefs.GetInt("LeaveTimeMinute", 1);
        int leaveTimeSecond =  PlayerPrefs.GetInt("LeaveTimeSecond", 1);
        // Missing keys give 1900-01-01 01:01:01, which checkNewLife treats as unsaved.
        leaveTime = new DateTime(leaveTimeYear,leaveTimeMonth,leaveTimeDay,leaveTimeHour,leaveTimeMinute,leaveTimeSecond);

        int newLifeTimeYear = PlayerPrefs.GetInt("NewLifeTimeYear", 1900);
        int newLifeTimeMonth = PlayerPrefs.GetInt("NewLifeTimeMonth", 1);
        int newLifeTimeDay = PlayerPrefs.GetInt("NewLifeTimeDay", 1);
        int newLifeTimeHour = PlayerPrefs.GetInt("NewLifeTimeHour", 1);
        int newLifeTimeMinute = PlayerPrefs.GetInt("NewLifeTimeMinute", 1);
        int newLifeTimeSecond = PlayerPrefs.GetInt("NewLifeTimeSecond", 1);
        newLifeTime = new DateTime(newLifeTimeYear,newLifeTimeMonth,newLifeTimeDay,newLifeTimeHour,newLifeTimeMinute,newLifeTimeSecond);
        
        GetNetworkTime();
        
    }

    public void updateNetworkTime()
    {
        // Called from FixedUpdate, where Time.deltaTime returns the fixed timestep, so the clock
        // follows scaled game time.
        networkTime = networkTime.AddSeconds(Time.deltaTime);
    }

    public int checkNewLife()
    {
       
        TimeSpan timeSpan = networkTime - newLifeTime;
        if (timeSpan.TotalMinutes >0)
        {
            // With a 30-minute interval and newLifeTime 70 minutes ago, the gap is 100, so 3 lives
            // (due 70, 40 and 10 minutes ago) with 10 minutes spent toward the next; truncation
            // means a life 0.5 minutes overdue still yields one.
            int totalMinuteGap = ((int)timeSpan.TotalMinutes) + newlifeTimeMinutes;
            int totalNewLife = (totalMinuteGap / newlifeTimeMinutes);
            int totalMinutesRemain = totalMinuteGap % newlifeTimeMinutes;
            
            // Year 1900 is the default read when no time was saved, so a first run schedules the
            // next life one interval ahead and grants none; leaveTime is then taken as now, so
            // later checks in the same session grant the lives that come due.
            if(newLifeTime.Year == 1900 || leaveTime.Year == 1900)
            {
                leaveTime = networkTime;
                DateTime time = new DateTime(networkTime.Year,networkTime.Month,networkTime.Day,networkTime.Hour,networkTime.Minute,networkTime.Second);
                time = time.AddMinutes(newlifeTimeMinutes);

                newLifeTime = new DateTime(time.Year,time.Month,time.Day,time.Hour,time.Minute,time.Second);
                return 0;
            }
            else
            {
                // Reschedules from the leftover minutes, so partial progress toward the next life
                // is kept.
                updateNextLifeTime(totalMinutesRemain);
            	return totalNewLife;
            }
        }
        else
        {
            return 0;
        }
    }

    public void updateNextLifeTime(int remainingTime )
    {
        // Rebuilding from whole fields drops sub-second ticks; with 10 of 30 minutes used, the
        // next life lands 20 minutes out.
        DateTime time = new DateTime(networkTime.Year,networkTime.Month,networkTime.Day,networkTime.Hour,networkTime.Minute,networkTime.Second);
        time = time.AddMinutes((newlifeTimeMinutes - remainingTime));
        
        newLifeTime = new DateTime(time.Year,time.Month,time.Day,time.Hour,time.Minute,time.Second);
        saveNewLifeTime();
    }


    public void resetNewLifeTimer()
    {
        // Starts a full interval from now, discarding progress, and persists it at once.
        DateTime time = new DateTime(networkTime.Year,networkTime.Month,networkTime.Day,networkTime.Hour,networkTime.Minute,networkTime.Second);
        time = time.AddMinutes(newlifeTimeMinutes);
        newLifeTime = new DateTime(time.Year,time.Month,time.Day,time.Hour,time.Minute,time.Second);
        saveNewLifeTime();
    }

    public void saveLeaveTime()
    {
        // Writes networkTime, not the leaveTime field, under the same six keys initTime reads.
        PlayerPrefs.SetInt("LeaveTimeYear", networkTime.Year);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("LeaveTimeMonth", networkTime.Month);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("LeaveTimeDay", networkTime.Day);
        PlayerPrefs.Save();

        PlayerPrefs.SetInt("LeaveTimeHour", networkTime.Hour);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("LeaveTimeMinute", networkTime.Minute);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("LeaveTimeSecond", networkTime.Second);
        PlayerPrefs.Save();
    }

    public void saveNewLifeTime()
    {
        PlayerPrefs.SetInt("NewLifeTimeYear", newLifeTime.Year);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("NewLifeTimeMonth", newLifeTime.Month);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("NewLifeTimeDay", newLifeTime.Day);
        PlayerPrefs.Save();

        PlayerPrefs.SetInt("NewLifeTimeHour", newLifeTime.Hour);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("NewLifeTimeMinute", newLifeTime.Minute);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("NewLifeTimeSecond", newLifeTime.Second);
        PlayerPrefs.Save();
    }

    public int getTimeToNewLifeInSeconds()
    {
        TimeSpan timespan = newLifeTime - networkTime;
        // Truncates toward zero, then clamps past-due times to 0.
        int totalSec =(int)timespan.TotalSeconds;
        if (totalSec <0)
        {
            totalSec = 0;
        }
        return totalSec;
    }

    public string getNewLifeTimerString()
    {
        // Never negative, so a due time already passed shows 00:00.
        int totalSec = getTimeToNewLifeInSeconds();
        int sec = totalSec % 60;
        // Hours are dropped: 3725 seconds gives 62 minutes, shown as 02:05.
        int min = (totalSec / 60) % 60;
        return string.Format("{0:00}:{1:00}", min, sec);             
    }
    public void GetNetworkTime()
    {
        // Uses the local system clock; startGetNetworkTime is the only other place that sets it.
        networkTime = DateTime.Now;
    }
    IEnumerator startGetNetworkTime(IPAddress [] addresses) 
    {
        
        byte[] ntpData = new byte[48];
        ntpData[0] = 0x1B;

        // Queries the first resolved address on the NTP port, so the array must be non-empty.
        IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);

        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        socket.Connect(ipEndPoint);
        socket.Send(ntpData);
        // Send and Receive block, so the whole exchange finishes before the coroutine's first
        // yield.
        socket.Receive(ntpData);
        socket.Close();

        // Bytes 40 to 47 of the reply hold the transmit timestamp: big-endian whole seconds, then
        // a 32-bit fraction of a second.
        ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
        ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];

        // Dividing by 2^32 turns the fraction into milliseconds, so 0x80000000 gives 500.
        var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

        // NTP timestamps count from 1900-01-01.
        networkTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);

        // Cleared so OnDestroy does not close it a second time.
        socket = null;
        yield return null;
    }


    void FixedUpdate()
    {
        updateNetworkTime();
    }
}
