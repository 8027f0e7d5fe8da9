/*
 * Captures one logged error as plain settable properties: its time, code, message and stack trace,
 * the screen orientation and rotation, and the session, case, rulebase, API method, arguments and
 * case model in play at that point.
 */
using System;
using Common.Core.Repositories;

namespace JalleTro.Domain
{
    public class LogErrorLogEntity : Entity
    {    
        public DateTime TimeStamp { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage {get; set;}
        public string StackTrace {get; set;}
        public string Parameters {get; set;}
        public string ScreenOrientation{get; set;}
        public string ScreenRotation{get; set;}
        public int SessionId {get; set;}
        public string CaseId { get; set; }
        public string RulebaseUuid { get; set; }
        public string ApiMethod { get; set; }
        public string MethodArguments { get; set; }
        public string CaseModel { get; set; }
    }
}
