/*
 * One finished sync run, which Sync inserts at the front of History, so the newest run comes
 * first.
 */
using System;

namespace Mitano.Model
{
    public class SyncHistory
    {
        public DateTime When { get; set; }

        public string Message { get; set; }

        public SyncHistory(DateTime When, string Message)
        {
            this.When = When;
            this.Message = Message;
        }
    }
}
