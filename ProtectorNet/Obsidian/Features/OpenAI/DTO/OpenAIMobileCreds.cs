/*
 * Holds an email, a visitor access link flag and a non-nullable visitor pass duration.
 */
using ProtectorNet.CommonActors;


namespace ProtectorNet.Obsidian.Features.OpenAI.DTO;

    public class OpenAIMobileCreds   
    {
        public string Email { get; set; } = default!;
        public bool HasVisitorAccessLink { get; set; }
        public float VisitorPassMaxDuration { get; set; }
    }
