/*
 * Sends POST requests to the game server with form fields, optional headers and an X-Signature
 * header, and returns the answer as JSON. PostRequest starts a coroutine on Toolbox.Shared that
 * builds the form, waits for the request and passes the parsed answer to onSuccess or onError.
 * ParseAnswer always yields a node, so both callbacks get JSON even when the body is empty or
 * unreadable. SignData gives the hex HMAC the caller passes as signature, computed over exactly
 * the text that is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;

// Talks to the game's server: signed POST requests with form fields, JSON answers.
public class CommManager
{
    public const string SIGNATURE_HEADER = "X-Signature";

    // HMAC-SHA256 over the values joined by '|', with the secret shared with the server;
    // the values are signed in the order they are sent in the form
    public string SignData(params string[] values)
    {
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(AppConfig.SigningSecret)))
        {
            // The 32-byte hash becomes 64 lowercase hex characters.
            byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", values)));
            var sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    // onSuccess gets the answer's JSON; onError the error's JSON (or a node with "error" when
    // the answer is no JSON); either may be null
    public void PostRequest(string host, string path, Dictionary<string, string> form, Dictionary<string, string> headers,
                            string signature, Action<JSONNode> onSuccess, Action<JSONNode> onError)
    {
        Toolbox.Shared.StartCoroutine(PostRequestCoroutine(host + path, form, headers, signature, onSuccess, onError));
    }

    public void ValidateSubscriptionContent(JSONArray receipts, Action<int> onResult)
    {
        // The same text is both sent and signed, so the signature covers the bytes the server
        // receives.
        string receiptsText = receipts.ToString();
        var form = new Dictionary<string, string> { { "receipts", receiptsText } };

        PostRequest(AppConfig.ServerHost, "/subscription/validate", form, null, SignData(receiptsText),
            (JSONNode json) => onResult(json["code"].AsInt),
            (JSONNode json) => onResult(json["code"].IsNumber ? json["code"].AsInt : -1));
    }

    private IEnumerator PostRequestCoroutine(string url, Dictionary<string, string> form, Dictionary<string, string> headers,
                                             string signature, Action<JSONNode> onSuccess, Action<JSONNode> onError)
    {
        var wwwForm = new WWWForm();
        if (form != null)
        {
            foreach (var field in form)
                wwwForm.AddField(field.Key, field.Value);
        }

        // The request is disposed only after the callbacks have run.
        using (UnityWebRequest request = UnityWebRequest.Post(url, wwwForm))
        {
            if (headers != null)
            {
                foreach (var header in headers)
                    request.SetRequestHeader(header.Key, header.Value);
            }
            if (!string.IsNullOrEmpty(signature))
                request.SetRequestHeader(SIGNATURE_HEADER, signature);

            UnityWebRequestAsyncOperation operation = request.SendWebRequest();
            // Yields at least once before checking isDone.
            do
            {
                yield return null;
            } while (!operation.isDone);

            // Parsed before the error check, so onError receives the server's JSON error body when
            // there is one.
            JSONNode json = ParseAnswer(request);
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log("[CommManager] " + url + " failed: " + request.error);
                if (onError != null)
                    onError(json);
            }
            else if (onSuccess != null)
            {
                onSuccess(json);
            }
        }
    }

    private static JSONNode ParseAnswer(UnityWebRequest request)
    {
        JSONNode json = null;
        string text = request.downloadHandler != null ? request.downloadHandler.text : null;
        try
        {
            // An empty body gives null without calling the parser.
            json = string.IsNullOrEmpty(text) ? null : JSON.Parse(text);
        }
        catch (FormatException)
        {
            json = null;
        }

        if (json == null)
        {
            json = new JSONObject();
            // A failed parse on a successful request has no request.error, so the node carries
            // "invalid answer" and goes to onSuccess.
            json.Add("error", new JSONString(request.error ?? "invalid answer"));
        }
        return json;
    }
}
