/*
 * Callback delegates for schedules and their data, and a record pairing a value with a tick.
 */
using System;

namespace Geometry
{
    public delegate void ScheduledCallback<TSchedule, T1, T2>(TSchedule ActionSchedule, Tick ActivationTick, T1 Action, T2 ActionData, object Parameter);

    public delegate void ScheduleCallback<TSchedule>(TSchedule ActionSchedule);

    public delegate void DataCallback<TData>(TData ActionData, object Parameter);

    public struct Scheduled<T>
    {
        /// <summary>
        /// The tick this value is tied to.
        /// </summary>
        public Tick Tick;
        public T Value;
    }
}
