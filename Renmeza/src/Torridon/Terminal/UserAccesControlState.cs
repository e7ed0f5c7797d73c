namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// Backed by int with implicit numbering from zero; reordering members changes stored or
    /// compared values.
    /// </summary>
    public enum UserAccesControlState : int
    {
        UserIdCanceled = 0,
        UserIdSpecified,                    //< ID characters in command
        UserIdInvalid,                      //< ID string with invalid characters
        UserIdNoPermission,                 //< ID is fine, but not found in cmds
        UserIdNotFoundInCmd,                //< User not found in cmd
        UserIdNoLongerRequired              //< User was requested, but is no longer required as no more commands
    }
}
