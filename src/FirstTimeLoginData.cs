/// <summary>
/// The reply of POST /player_registrations and of the PIN check (PUT /player_registrations/{id}).
/// </summary>
[System.Serializable]
public class FirstTimeLoginData
{
    [System.Serializable]
    public class PlayerRegistration
    {
        public string public_id;
        public string licence_code;
        public string rapid_response_code;
        public string target_completed_at;
    }

    public string player_name;
    public string licence_expiry;
    public PlayerRegistration player_registration;
}
