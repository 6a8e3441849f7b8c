/*
 * Carries an error code, a message and a list of ValidationError entries; all three start as null
 * despite default!.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

   public class ResponseStatus
   {
      public string ErrorCode { get; set; } = default!;
      public string Message { get; set; } = default!;
      public List<ValidationError> Errors { get; set; } = default!;
   }
