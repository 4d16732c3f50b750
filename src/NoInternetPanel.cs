using UnityEngine;

public class NoInternetPanel : MonoBehaviour
{
  // Use this for initialization
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {
    // The panel hides itself as soon as the servers become reachable again.
    if (!PingAPI.CannotReachE3Servers())
      gameObject.SetActive(false);
  }
}
