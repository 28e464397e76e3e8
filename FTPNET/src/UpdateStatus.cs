/*
 * Delegate reporting a transfer item's byte count and status code.
 */
namespace FTP.NET
{
	public delegate void UpdateStatus(FTPItem item, long bytesTransferred, int status);
}
