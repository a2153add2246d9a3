/*
 * Records nested stopwatch timings. A TimeLog starts timing when created, AddPart adds a child
 * that starts at once, and Stop freezes this log's elapsed time and then stops every child, so
 * stopping the root closes all open parts. ToJson serialises the whole tree.
 */
using OptiSync;
using OptiSync.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SelroTro.MotoDB.OptiSync.Test
{
    public class TimeLog : ITimeLogger
    {
        public string Name { get; set; }
        private Stopwatch _timer;
        public TimeSpan Time { get; private set; }
        public List<TimeLog> TimeParts { get; set; }

        public TimeLog(string name)
        {
            this.Name = name;
            TimeParts = new List<TimeLog>();
            _timer = Stopwatch.StartNew();
        }

        public void Stop()
        {
            // A second Stop returns early, so a part already stopped keeps its first Time when its
            // parent stops later.
            if (!_timer.IsRunning)
                return;
            _timer.Stop();
            Time = _timer.Elapsed;
            foreach (var part in TimeParts)
            {
                part.Stop();
            }
        }

        public ITimeLogger AddPart(string partName)
        {
            if (!_timer.IsRunning)
                throw new Exception("Timer is stopped");
            var part = new TimeLog(partName);
            this.TimeParts.Add(part);
            return part;
        }


        public string ToJson()
        {
            return global::OptiSync.Helpers.JsonHandler.ToJson(this);
        }
    }

    public class TimeLoggerRepository
    {

    }
}
