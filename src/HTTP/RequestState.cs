/*
 * Enum of request progress: waiting, reading, or done.
 */
using System.Security.Cryptography;


namespace HTTP
{
	public enum RequestState
	{
		Waiting,
		Reading,
		Done,
	}
}
