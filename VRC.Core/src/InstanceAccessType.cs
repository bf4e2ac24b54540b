namespace VRC.Core
{
    /// <summary>
    /// Public must stay the zero value: location parsing treats an unset type as Public.
    /// </summary>
    public enum InstanceAccessType
    {
        Public,
        FriendsOfGuests,
        FriendsOnly,
        InviteOnly,
        InvitePlus,
        Group
    }
}
