/*
 * Holds the Guid that names one stored stream; its text form is that Guid's string.
 */
using System;

namespace JalleTro.Core
{
    public class Identifier
    {
        public Identifier(Guid sessionId) => this.SessionId = sessionId;

        public Guid SessionId { get; private set; }

        public override string ToString() => this.SessionId.ToString();
    }
}
