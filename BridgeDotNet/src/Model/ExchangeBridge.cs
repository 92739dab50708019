using System;
using Microsoft.Exchange.WebServices.Data;

namespace BridgeDotNet.Model {
	/// <summary>
	/// The idot class that handles exchange calls.
	/// </summary>
	public class ExchangeBridge {
		private ExchangeService service;
		
		/// <summary>
		/// Gets the INTERNAL exchange service.
		/// </summary>
		public ExchangeService Service { get { return this.service; } }

		/// <summary>
		/// Makes a connection to the Exchange Server.
		/// </summary>
		/// <param name="Server">The connections server string URL.</param>
		/// <param name="Credentials">The connections credentials.</param>
		/// <returns>If the call was successful or not.</returns>
		public bool Connect(string Server, WebCredentials Credentials) {
			// Connect only configures the service and sends no request, so it always returns true;
			// errors show up on the first call.
			this.service = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
			this.service.Credentials = Credentials;
			this.service.Url = new Uri(Server);
			return true;
		}

		/// <summary>
		/// Makes a test connection to the Exchange Server.
		/// </summary>
		/// <param name="Server">The connections server string URL.</param>
		/// <param name="Credentials">The connections credentials.</param>
		/// <returns>If the call was successful or not.</returns>
		public bool TestConnectivity(string Server, WebCredentials Credentials) {
			ExchangeService s = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
			s.Credentials = Credentials;
			s.Url = new Uri(Server);
			// The test makes a real request over a two-month window centred on today. A failure
			// throws; it is never reported as false.
			CalendarView CalendarView = new CalendarView(System.DateTime.Today.AddMonths(-1), System.DateTime.Today.AddMonths(1));
			s.FindAppointments(WellKnownFolderName.Calendar, CalendarView);
			return true;
		}

		/// <summary>
		/// Returns a list of calendar items from the server.
		/// </summary>
		public FindItemsResults<Appointment> GetCalendarItems(PropertySet props, CalendarView View) {
			// The props argument is not used.
			return (this.service.FindAppointments(WellKnownFolderName.Calendar, View));
		}

		/// <summary>
		/// Returns the recurring master of the item id.
		/// </summary>
		/// <param name="ItemId">The item id.</param>
		/// <returns>The recurring master appointment.</returns>
		public Appointment GetRecurringMaster(ItemId ItemId) {
			return (Appointment.BindToRecurringMaster(this.service, ItemId));
		}
	}
}
