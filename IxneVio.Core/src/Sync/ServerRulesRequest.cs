/*
 * Holds one rule request's settable values; Action starts as "list" and the optional values start
 * as null.
 */
namespace WelnoTix.MailClient.IxneVio.Sync
{
    public sealed class ServerRulesRequest
    {
        public string Action { get; set; } = "list";
        public string RuleId { get; set; } = "";
        public Model.MailRule? Rule { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from 0 or false.
        /// </summary>
        public int? Sequence { get; set; }
        public bool? Enabled { get; set; }
    }
}
