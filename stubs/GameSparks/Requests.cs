// Stand-in for GameSparks.Api.Requests: the five requests src sends; Send hands them to GS, which replies on a later frame.
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests {
	public class GSTypedRequest<TRequest, TResponse> where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse, new() {
		internal readonly string requestClass;
		internal readonly Dictionary<string, object> data = new Dictionary<string, object>();

		internal GSTypedRequest(string requestClass) { this.requestClass = requestClass; }

		internal TRequest Set(string key, object value) {
			data[key] = GSData.Copy(value);
			return (TRequest)this;
		}

		/// <summary>
		/// Only the single-callback Send exists here, while the SDK also offers a Send that takes
		/// separate success and error callbacks.
		/// </summary>
		public void Send(Action<TResponse> callback) {
			GS.Send(requestClass, GSData.Copy(data) as Dictionary<string, object>, (reply) => {
				TResponse response = new TResponse();
				response.response = new GSData(reply);
				if (callback != null) callback(response);
			});
		}
	}

	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse> {
		public LogEventRequest() : base("LogEventRequest") { }
		public LogEventRequest SetEventKey(string eventKey) { return Set("eventKey", eventKey); }
		public LogEventRequest SetEventAttribute(string attributeName, string value) { return Attribute(attributeName, value); }
		public LogEventRequest SetEventAttribute(string attributeName, long value) { return Attribute(attributeName, value); }
		public LogEventRequest SetEventAttribute(string attributeName, GSData value) { return Attribute(attributeName, value == null ? null : value.data); }

		LogEventRequest Attribute(string name, object value) {
			object attributes;
			if (!data.TryGetValue("attributes", out attributes)) data["attributes"] = attributes = new Dictionary<string, object>();
			((Dictionary<string, object>)attributes)[name] = GSData.Copy(value);
			return this;
		}
	}

	public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse> {
		public AuthenticationRequest() : base("AuthenticationRequest") { }
		public AuthenticationRequest SetUserName(string userName) { return Set("userName", userName); }
		public AuthenticationRequest SetPassword(string password) { return Set("password", password); }
	}

	public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse> {
		public RegistrationRequest() : base("RegistrationRequest") { }
		public RegistrationRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }
		public RegistrationRequest SetUserName(string userName) { return Set("userName", userName); }
		public RegistrationRequest SetPassword(string password) { return Set("password", password); }
	}

	public class KongregateConnectRequest : GSTypedRequest<KongregateConnectRequest, AuthenticationResponse> {
		public KongregateConnectRequest() : base("KongregateConnectRequest") { }
		public KongregateConnectRequest SetUserId(string userId) { return Set("userId", userId); }
		public KongregateConnectRequest SetGameAuthToken(string gameAuthToken) { return Set("gameAuthToken", gameAuthToken); }
		public KongregateConnectRequest SetSwitchIfPossible(bool switchIfPossible) { return Set("switchIfPossible", switchIfPossible); }
		public KongregateConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLinkToCurrentPlayer) { return Set("doNotLinkToCurrentPlayer", doNotLinkToCurrentPlayer); }
	}

	public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse> {
		public AccountDetailsRequest() : base("AccountDetailsRequest") { }
	}
}
