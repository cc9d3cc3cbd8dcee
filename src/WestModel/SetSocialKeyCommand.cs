/*
 * Sends a key for a social service to the server service and only logs whether that worked; the
 * command reports OK in every case, including when no server service is attached.
 */
using BaseModel;

namespace WestModel
{
    public class SetSocialKeyCommand : ModelCommand
    {
        /// <summary>
        /// Which social service the key belongs to; it also appears in both log messages.
        /// </summary>
        public SocialService Service;
        public string Key;

        public SetSocialKeyCommand()
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;

            if (manager2.ServerService != null)
            {
                bool result = manager2.ServerService.SetSocialKey(Service, Key);

                if (result)
                {
                    manager2.Debug.Log("SetSocialKey succeeded " + Service);
                }
                else
                {
                    manager2.Debug.LogError("SetSocialKey failed " + Service);
                }
            }

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
