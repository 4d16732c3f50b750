using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The avatar choice panel. Each avatar is a selectable child whose Image shows the avatar sprite;
/// selecting one (InputWebGL.SetMaskSelected passes no event data, so the EventSystem's current
/// selection is used) makes it the player's avatar, saved locally and queued for POST /avatars.
/// Its Done button continues to nextObject as any IntroPanel.
/// </summary>
public class ChooseAvatar : IntroPanel, ISelectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected == null)
            return;

        Image image = selected.GetComponentInChildren<Image>();
        if (image == null || image.sprite == null)
            return;

        GeneralData.AvatarSprite_global = image.sprite;
        GeneralData.SaveAvatarData();
        ServerDataSender.AddAvatarData();
    }
}
