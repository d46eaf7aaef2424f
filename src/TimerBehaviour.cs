using System;
using UnityEngine;

// Calls onTick with the seconds since it was added, first after delay and then every interval (each frame when 0);
// onEnd runs when the timer or its host is destroyed.
public class TimerBehaviour : MonoBehaviour
{
    private Action<float> onTick;
    private Action onEnd;
    private float interval;
    private float startTime;
    private float nextTime;

    public static TimerBehaviour AddBehaviour(Action<float> onTick, float delay, float interval, Action onEnd, GameObject host)
    {
        TimerBehaviour timer = host.AddComponent<TimerBehaviour>();
        timer.onTick = onTick;
        timer.onEnd = onEnd;
        timer.interval = interval;
        timer.startTime = Time.time;
        timer.nextTime = Time.time + delay;
        return timer;
    }

    void Update()
    {
        if (Time.time >= nextTime)
        {
            nextTime += interval;
            onTick(Time.time - startTime);
        }
    }

    void OnDestroy()
    {
        if (onEnd != null)
        {
            onEnd();
        }
    }
}
