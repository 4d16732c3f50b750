// Stands in for PDF Renderer's PDFViewer (Paroxe.PdfRenderer), a document renderer. Nothing is drawn:
// LoadDocumentFromWeb downloads the document over HTTP (System.Net.Http, through the BestHTTP stand-in, so
// the result arrives on the main thread) and IsLoaded turns true when a document arrives.
using System;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFViewer : MonoBehaviour
    {
        public bool IsLoaded { get; private set; }
        byte[] document;

        public void LoadDocumentFromWeb(string url, string password, int pageIndex)
        {
            IsLoaded = false; document = null;
            new BestHTTP.HTTPRequest(new Uri(url), (req, resp) =>
            {
                if (resp != null && resp.IsSuccess && resp.Data != null && resp.Data.Length > 0)
                {
                    document = resp.Data; IsLoaded = true;
                }
                else
                    Debug.LogError("[PDFViewer] Could not load " + url + " (" + (resp != null ? "status " + resp.StatusCode : req.State + " " + req.Exception?.Message) + ")");
            }).Send();
        }
    }
}
