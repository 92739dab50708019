/*
 * Maps a CalendarType value to a new instance of the matching calendar subclass. Each call builds
 * a new object, and no instance is cached or shared.
 */
using System;

namespace Mitano.Model {

    public static class CalendarFactory {

        #region Methods
        public static CalendarBase Create(CalendarType CalendarType) {
            switch (CalendarType) {
            case CalendarType.Google:
                return new CalendarGoogle();
            case CalendarType.LotusNotes6:
                return new CalendarNotes6();
            case CalendarType.LotusNotes8:
                return new CalendarNotes8();
            case CalendarType.MicrosoftOutlook:
                return new CalendarOutlook();
            case CalendarType.MicrosoftExchange:
                return new CalendarExchange();
            case CalendarType.WebDav:
                return new CalendarWebDav();
            }
            // Reached for any type without a case above, such as Undefined. The exception message
            // names the type that was asked for.
            throw new Exception(String.Format("CalendarFactory cannot create '{0}'", CalendarType));
        }
        #endregion Methods
    }
}
