/*
 * Holds patrol time records. PatrolLog covers one user's session on the server given by ServerId,
 * and each PatrolLogEvent belongs to a log through PatrolLogId and to a character. PDServer ties a
 * server to its area of patrol.
 */
using Solvario.Fivem.Framework.Models;
using System;

namespace Solvario.Fivem.Framework.Models
{
    public class PatrolLogEvent
    {
        public int PatrolLogEventId { get; set; }

        public DateTime StartedAt { get; set; }   

        public DateTime EndedAt { get; set; }

        /// <summary>
        /// Duration and DurationSeconds are separate stored fields, and nothing here derives one
        /// from the other, so code that writes either one should set both.
        /// </summary>
        public string Duration { get; set; }

        public int DurationSeconds { get; set; }

        // Foreign Keys
        public int CharacterId { get; set; }

        public int PatrolLogId { get; set; }

    }

    public class PatrolLog
    {
        public int PatrolLogId { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public string Duration { get; set; }

        public int DurationSeconds { get; set; }

        public PatrolLogType Type { get; set; }

        public int ServerId { get; set; }

        public int UserId { get; set; }     

    }

    public class PDServer
    {
        public int ServerId { get; set; }   

        public bool IsDevServer {  get; set; }

        // Foreign Keys:
        public AreaOfPatrol AreaOfPatrol { get; set; }
    }

    public class AreaOfPatrol
    {
        public int AopId { get; set; }  

        public string Name { get; set; }
    }
}
