/*
 * Shows the subscription object in Awake, then hides it in OnEnable, which Unity runs straight
 * after Awake for an active object.
 */
using TMPro;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing
{
	public class IAP : MonoBehaviour
	{
        public GameObject        subscription;
        public TextMeshProUGUI   messageText;
        public TextMeshProUGUI   errorText;

        public IAP()
        {

        }

        void Awake()
        {
            subscription.SetActive(true);
        }


        void OnEnable()
        {
            subscription.SetActive(false);
        }
    }
}
