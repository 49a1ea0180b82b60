/*
 * Requests tournament status through a GET to /tournaments/status and wraps the reply's tournament
 * data. The request sends no payload or query parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Player;
using GarleVel.Utils;
using UnityEngine;

public class TournamentDataResponse : ServerEventArgs
{
	public TournamentsData tournamentsData;

	public TournamentDataResponse()
	{
		
	}

	public TournamentDataResponse(int statusCode, Dictionary<string, object> data) : base(statusCode, data)
	{
		// Reads "td" with the dictionary indexer, so a reply without that key throws
		// KeyNotFoundException instead of leaving tournamentsData null.
		var tournamentData = data["td"] as IDictionary<string, object>;
		this.tournamentsData = new TournamentsData(tournamentData);
	}
}
	
public class TournamentStatusRequest : ServerRequest
{
	private const string ENDPOINT = "/tournaments/status";
    public String id;

	public TournamentStatusRequest()
	{
		
	}

	public TournamentDataResponse response
    {
		get { return internalResponse as TournamentDataResponse; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.GET_TOURNAMENTS_STATUS;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = TournamentStatusRequest.ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Get;
		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string,object> jsonData )
	{
		internalResponse = new TournamentDataResponse( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
