// Client script of the Live Meeting web parts: warns before following a link once the user's
// Live Meeting ticket may have expired.
var LMWP_TicketExpires = null;

// Records when the ticket, valid for the given number of seconds from now, runs out.
function LMWP_SetTimeout(timeout)
{
	LMWP_TicketExpires = new Date().getTime() + timeout * 1000;
}

// Returns whether to follow the link: always before the ticket runs out, after that only when
// the user confirms the message.
function LMWP_ShowTicketTimeoutConfirmation(message)
{
	if (LMWP_TicketExpires == null || new Date().getTime() < LMWP_TicketExpires)
	{
		return true;
	}
	return confirm(message);
}
