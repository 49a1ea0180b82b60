/*
 * Registers this device's push token with the server through a PUT to /player/register/push-token.
 * The payload pairs the token with Unity's unique device identifier and always names GOOGLE as the
 * platform, and the reply is wrapped without extra parsing.
 */
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using GarleVel.Player;

public class RegisterPushTokenEventArgs: ServerEventArgs
{
	public RegisterPushTokenEventArgs() {}
    /// <summary>
    /// Adds no fields of its own; callers read only what the base ServerEventArgs parses.
    /// </summary>
    public RegisterPushTokenEventArgs( int statusCode, Dictionary<string,object> data ) : base( statusCode, data ) {}
}

public class RegisterPushTokenRequest : ServerRequest
{
	const string ENDPOINT = "/player/register/push-token";
	public string token;

	public RegisterPushTokenRequest( string token )
	{
		this.token = token;
	}

	public RegisterPushTokenEventArgs response {
		get { return internalResponse as RegisterPushTokenEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.REGISTER_PUSH_TOKEN;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = RegisterPushTokenRequest.ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Put;

		serverRequestArgs.payload["token"] = this.token;
		// Identifies the device through Unity's SystemInfo, so a token registered again from the
		// same device is sent with the same id.
		serverRequestArgs.payload["deviceId"] = SystemInfo.deviceUniqueIdentifier;

		serverRequestArgs.payload["platform"] = GamePlatform.GOOGLE;

		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string,object>jsonData )
	{
		this.internalResponse = new RegisterPushTokenEventArgs( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
