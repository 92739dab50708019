/*
 * A placeholder calendar of undefined type that never connects. Connect and TestConnectivity both
 * return false, and it prints as "Dummy".
 */
using Mitano.Common;
using Mitano.Model;

namespace Mitano.Model {
    public class CalendarDummy : CalendarBase {
        #region Constructor
        public CalendarDummy() {
        // Undefined is a type that CalendarFactory.Create has no case for.
        this.CalendarType = CalendarType.Undefined;
        }
        #endregion Constructor

        #region Overrides
        /// <summary>
        /// A printable name: "Dummy"
        /// </summary>
        public override string ToString() { return "Dummy"; }

        public override bool Connect() { return false; }

        public override bool TestConnectivity(string Server, string Account, string Password) { return false; }
        #endregion Overrides
    }
}
