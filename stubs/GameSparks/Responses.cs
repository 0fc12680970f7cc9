// Stand-in for GameSparks.Api.Responses: views over the reply GSData (error, scriptData and the top-level fields src reads).
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class GSTypedResponse {
		internal GSData response = new GSData(null);

		public bool HasErrors { get { return response.ContainsKey("error"); } }
		public GSData Errors { get { return response.GetGSData("error"); } }
		public GSData ScriptData { get { return response.GetGSData("scriptData"); } }
	}

	public class LogEventResponse : GSTypedResponse { }

	public class AuthenticationResponse : GSTypedResponse {
		public string UserId { get { return response.GetString("userId"); } }
		public bool? NewPlayer { get { return response.GetBoolean("newPlayer"); } }
	}

	public class RegistrationResponse : GSTypedResponse {
		public string UserId { get { return response.GetString("userId"); } }
	}

	public class AccountDetailsResponse : GSTypedResponse {
		public string DisplayName { get { return response.GetString("displayName"); } }
		public long? Currency1 { get { return response.GetLong("currency1"); } }
	}
}
