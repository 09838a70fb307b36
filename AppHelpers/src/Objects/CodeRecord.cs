/*
 * Stored code with an action, a creator ID and a rule ID, plus the inherited record fields.
 */
using System;

namespace App.Helpers.Objects
{
    public class CodeRecord : BaseModel
    {
        public string Code { get; set; }
        public int Action { get; set; }
        public long CreatedBy { get; set; }
        public long RuleId { get; set; }
    }
}
