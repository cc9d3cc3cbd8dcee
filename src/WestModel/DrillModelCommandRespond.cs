/*
 * Response to a model command, linked to it through the command's SequenceId and holding the
 * DrillModelResult as an integer Code. Non-OK results also get the enum name as Message, and
 * GetModelResult casts Code back to the enum.
 */
using System;
using BaseModel;

namespace WestModel
{
    /// <summary>
    /// Implementation of 'ICommandRespond'
    /// </summary>
    [Serializable()]
    public class DrillModelCommandRespond : ModelCommandRespond
    {
        public DrillModelCommandRespond()
        {
        }

        public DrillModelCommandRespond(ModelCommand command, DrillModelResult result) : base(command.SequenceId)
        {
            Code = result == DrillModelResult.OK ? (int)DrillModelResult.OK : (int)result;
            if (Code != (int)DrillModelResult.OK)
            {
                Message = result.ToString();
            }
        }

        public DrillModelResult GetModelResult()
        {
            return (DrillModelResult)Code;
        }
    }
}
