/*
 * Runs one-shot delayed callbacks and passes the frame's Update, LateUpdate and quit events on to
 * subscribers from one scene component. Each frame, every inserted Timer counts its delay down by
 * the frame time and fires once the delay reaches zero, and dead timers are then dropped from the
 * list.
 */
using Game.Timer;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Game.Timer
{
    public class TimeTrigger: MonoSingleton<TimeTrigger>
    {
        List<Timer> timerList = new List<Timer>();

        public void InsertTimer(Timer timer)
        {
            timerList.Add(timer);
        }

        public void RemoveTimer(Timer timer)
        {
            timerList.Remove(timer);
        }

        public event Action OnUpdate;
        public event Action OnLateUpdate;
        public event Action OnQuit;

        private void Update()
        {
            if (OnUpdate != null) OnUpdate();
            // Iterates over a copy so that a callback may insert or remove timers without breaking
            // the loop.
            foreach (var timer in timerList.ToArray())
            {
                timer.Update();
            }
            for (int i = timerList.Count - 1; i>=0; --i)
            {
                var timer = timerList[i];
                if (timer.IsDead)
                {
                    timerList.Remove(timer);
                }
            }
        }

        private void LateUpdate()
        {
            if (OnLateUpdate != null) OnLateUpdate();
        }

        private void OnApplicationQuit()
        {
            if (OnQuit != null) OnQuit();
        }
    }

    public class Timer
    {
        float _delaySec;

        Action _callback;

        public Timer(float delay, Action callback)
        {
            _delaySec = delay;
            _callback = callback;
        }

        /// <summary>
        /// A timer built with a delay of zero or less is dead at once, so the next frame removes it
        /// without ever running its callback.
        /// </summary>
        public bool IsDead { get { return _delaySec <= 0; } }

        public void Update()
        {
            if (_delaySec > 0)
            {
                _delaySec -= Time.deltaTime;
                if (_delaySec <= 0)
                {
                    if (_callback != null) _callback();
                }
            }
        }
    }

}
