/*
 * Exception that carries an APIStatusCodes value, which starts as Undefined. Get returns one
 * shared instance, created on its first call, so a StatusCode set through it is seen by every
 * caller of Get. The public constructors create independent instances.
 */
using System;

namespace SimStore.SimStore2020
{
    public class APIException : Exception
    {

		public enum APIStatusCodes
		{
			Undefined = -1,
			Unauthorized = 0,
			Forbidden = 1,
			NotFound = 2,
			OK = 3,
			ConnectionFailure = 4,
			AcquireNewTokenFailure = 5
		}
		//Singleton
		private static APIException _instance;
		APIStatusCodes statusCode = APIStatusCodes.Undefined;
		public APIStatusCodes StatusCode
		{
			get { return statusCode; }
			set
			{ 
				statusCode = value; 
			}
		}

		public static APIException Get() {
			if (_instance == null) {
				_instance = new APIException();
			}
			return _instance;
		}

		public APIException() { }

		public APIException(string message) : base(message) { }

	}
}
