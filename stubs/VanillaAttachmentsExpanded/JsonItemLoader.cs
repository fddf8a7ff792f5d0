// Stand-in for the VanillaAttachmentsExpanded mod's item loader: it takes an item in from its JSON.
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace VanillaAttachmentsExpanded
{
    public static class JsonItemLoader
    {
        public static void RegisterItemFromJsonString(string json)
        {
            JObject item = JObject.Parse(json);
            string sprite = (string)item["EmbeddedSpritePath"];
            string spriteText = sprite == null ? "no sprite" : $"sprite of {Convert.FromBase64String(sprite).Length} bytes";
            Debug.Log($"[VAE] Registered item '{item["Name"]}' with {spriteText}.");
        }
    }
}
