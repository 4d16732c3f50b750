using System;
using BestHTTP;
using UnityEngine;

/// <summary>
/// Loads the customer's and reseller's logos (small for the header, large for the splash and the
/// game over screen) from the URLs in the branding data, keeping each one once loaded.
/// </summary>
public class BrandingHandler : EMSingleton<BrandingHandler>
{
    public delegate void TextureLoaded(bool loaded, Texture2D texture);

    public class Logo
    {
        public string url;
        public Texture2D texture;

        public void LoadTexture(string url, TextureLoaded callback)
        {
            if (url == this.url && texture != null)
            {
                callback(true, texture);
                return;
            }
            this.url = url;
            texture = null;
            new HTTPRequest(new Uri(url), HTTPMethods.Get, (request, response) =>
            {
                bool loaded = request.State == HTTPRequestStates.Finished && response != null && response.IsSuccess;
                if (loaded)
                {
                    Texture2D image = new Texture2D(2, 2);
                    loaded = image.LoadImage(response.Data);
                    if (loaded && url == this.url)
                        texture = image;
                }
                if (!loaded)
                    Debug.LogWarning("Branding logo not loaded: " + url);
                callback(loaded, texture);
            }).Send();
        }
    }

    public Logo customerSmall = new Logo();
    public Logo customerLarge = new Logo();
    public Logo resellerSmall = new Logo();
    public Logo resellerLarge = new Logo();

    public static BrandingHandler Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// The game over screen is branded only when the customer's large logo has been loaded.
    /// </summary>
    public bool ShowGameOverBrandingScreen()
    {
        return customerLarge.texture != null;
    }
}
