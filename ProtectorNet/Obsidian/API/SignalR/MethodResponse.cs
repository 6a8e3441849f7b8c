/*
 * Answers the request named by RequestId with a MethodResult code and response text.
 */
using System;


namespace ProtectorNet.Obsidian.API.SignalR;

    public class MethodResponse
    {
        public Guid RequestId { get; set; }
        public MethodResult Result { get; set; }
        public string Response { get; set; } = default!;
    }
