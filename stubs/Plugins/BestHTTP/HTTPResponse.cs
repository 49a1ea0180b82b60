// BestHTTP stand-in: HTTPResponse holds the status, reason phrase and body of one answer.
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		public HTTPResponse(int statusCode, string message, byte[] data)
		{
			StatusCode = statusCode;
			Message = message;
			Data = data;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public byte[] Data { get; private set; }

		public string DataAsText
		{
			get { return Data == null ? string.Empty : Encoding.UTF8.GetString(Data); }
		}
	}
}
