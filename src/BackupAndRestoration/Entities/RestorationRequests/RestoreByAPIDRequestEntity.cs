/*
 * A restore request whose type is fixed to RestoreByAPID. Its source starts as UI but stays
 * settable, and all location handling comes from BaseRequestEntity.
 */
using BackupAndRestoration.Globals;
using BackupAndRestoration.Interfaces;

namespace BackupAndRestoration.Entities.RestorationRequests
{
    public class RestoreByAPIDRequestEntity : BaseRequestEntity
    {
        public override RestoreEnumerations.RestoreRequestSource RequestSource { get; set; }
        public override RestoreEnumerations.RestoreRequestType RequestType { get { return RestoreEnumerations.RestoreRequestType.RestoreByAPID; } }

        public RestoreByAPIDRequestEntity(string correlation_id) : base(correlation_id)
        {
            RequestSource = RestoreEnumerations.RestoreRequestSource.UI;
        }
    }
}
