/*
 * Declares callback signatures that build entry and invitee objects, and status enums for invitees
 * and items.
 */
namespace BridgeDotNet.Model {
    public delegate object ExchangeEntry(string RefId, string Title, string Location, string Content);
    public delegate object InviteeEntry(object Entry, string Email, bool IsOptional, bool IsOrganiser, ExchangeInviteeStatus Status);
    /// <summary>
    /// None comes first, so it is each enum's default value.
    /// </summary>
    public enum ExchangeInviteeStatus { None, Invited, Accepted, Tentative, Declined }
    public enum ExchangeItemStatus { None, Confirmed, Tentative, Cancelled }
}
