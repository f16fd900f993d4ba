/*
 * Reports a user service call's outcome as two flags and a message, set by three factories that
 * separate success, ordinary failure and denial.
 */
namespace pelvatra.Core.Services.Auth
{
	public class UserServiceResponse
	{
		public bool IsOk { get; set; }
		public bool IsAuthorized { get; set; }
		public string ErrorMessage { get; set; }

		public static UserServiceResponse OkResponse()
		{
			return new UserServiceResponse
			{
				IsOk = true,
				ErrorMessage = string.Empty,
				IsAuthorized = true
			};
		}

		/// <summary>
		/// IsAuthorized stays true here, so callers can tell this failure from a denial.
		/// </summary>
		public static UserServiceResponse FailedResponse(string errorMessage)
		{
			return new UserServiceResponse
			{
				IsOk = false,
				ErrorMessage = errorMessage,
				IsAuthorized = true
			};
		}

		public static UserServiceResponse UnauthorizedResponse(string errorMessage)
		{
			return new UserServiceResponse
			{
				IsOk = false,
				IsAuthorized = false,
				ErrorMessage = errorMessage
			};
		}
	}
}
