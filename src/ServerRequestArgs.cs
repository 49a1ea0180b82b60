/*
 * Carries one request's HTTP method, endpoint path and payload, which starts empty.
 */
using System;
using System.Collections.Generic;
using BestHTTP;

public class ServerRequestArgs {
    public HTTPMethods httpMethod;
    public String endpoint;
    public IDictionary<String, Object> payload = new Dictionary<String, Object>();
}
