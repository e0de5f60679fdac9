/*
 * Seven void callback delegate types; five pass an int job id and an IntPtr hDC, while
 * eveStartDocPre and eveEnabledPre take no arguments.
 */
using System;

namespace CDIntf
{
	public delegate void eveStartDocPre();
	public delegate void eveStartDocPost(int nJobId, IntPtr hDC);
	public delegate void eveEndDocPre(int nJobId, IntPtr hDC);
	public delegate void eveEndDocPost(int nJobId, IntPtr hDC);
	public delegate void eveEnabledPre();
	public delegate void eveStartPage(int nJobId, IntPtr hDC);
	public delegate void eveEndPage(int nJobId, IntPtr hDC);
}
