/*
 * Pairs a tenant id with a 64-bit account number.
 */
using System;


namespace ProtectorNet.Obsidian.API.SignalR;

   public class SetAccountNumberRequest
   {
      public Guid TenantId { get; set; }
      public long AccountNumber { get; set; }
   }
