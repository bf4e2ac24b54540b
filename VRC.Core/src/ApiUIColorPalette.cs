/*
 * Models a named UI color palette: one string each for highlights, icons, buttons, backgrounds,
 * text and subtext, plus an owner id. Fetch and Save work against a static in-process dictionary
 * keyed by palette id. Save assigns an id when the palette has none and stores the instance, and
 * Fetch returns a snapshot of every stored palette. Results reach callers through their success
 * callbacks synchronously, before the method returns. Update copies every field, including the id,
 * from another palette into this instance.
 */
namespace VRC.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BestHTTP;
    using Token = BestHTTP.JSON.Json.Token;

    public class APIUIColorPalette : ApiModel
    {
        private const string endpoint = "user/palettes";
        private const string endpoint_current = "user/palettes/equipped";

        [ApiField]
        public string ownerId { get; set; }
        [ApiField]
        public string name { get; set; }
        [ApiField]
        public string highlights { get; set; }
        [ApiField]
        public string icons { get; set; }
        [ApiField]
        public string buttons { get; set; }
        [ApiField]
        public string backgrounds { get; set; }
        [ApiField]
        public string text { get; set; }
        [ApiField]
        public string subtext { get; set; }

        public static void Fetch(Action<IEnumerable<APIUIColorPalette>> onSuccess = null, Action<string> onError = null)
        {
            ApiModelListContainer<APIUIColorPalette> container = new ApiModelListContainer<APIUIColorPalette>();
            container.OnSuccess = c => onSuccess?.Invoke((c as ApiModelListContainer<APIUIColorPalette>)?.ResponseModels);
            container.OnError = c => onError?.Invoke(c.Error);

            // ToList copies the dictionary's values, so later saves do not change a list already
            // handed to onSuccess.
            IEnumerable<APIUIColorPalette> palettes = _fakeApi.Values.ToList();
            onSuccess?.Invoke(palettes);
        }

        /// <summary>
        /// Save the given palette.
        /// If palette does not exist, it will be created;
        /// Otherwise, it will be updated.
        /// </summary>
        public static void Save(APIUIColorPalette target, Action<APIUIColorPalette> onSuccess = null, Action<string> onError = null)
        {
            ApiModelContainer<APIUIColorPalette> container = new ApiModelContainer<APIUIColorPalette>();
            container.OnSuccess = c =>
            {
                target.Update(c.Model as APIUIColorPalette);
                onSuccess?.Invoke(target);
            };
            container.OnError = c => onError?.Invoke(c.Error);


            Dictionary<string, Token> data = new Dictionary<string, Token>
            {
                { "name", target.name },
                { "highlights", target.highlights },
                { "icons", target.icons },
                { "buttons", target.buttons },
                { "backgrounds", target.backgrounds },
                { "text", target.text },
                { "subtext", target.subtext }
            };

            // fake api :>
            if (string.IsNullOrEmpty(target.id))
            {
                // A new id is "pal_" plus the current palette count padded to five digits; with
                // three palettes stored this gives "pal_00003".
                target.id = $"pal_{_fakeApi.Count:00000}";
            }
            // Indexer assignment replaces any palette already stored under this id instead of
            // throwing on a duplicate key.
            _fakeApi[target.id] = target;
            onSuccess?.Invoke(target);
        }

        public static void GetCurrent(Action<APIUIColorPalette> onSuccess = null, Action<string> onError = null)
        {
            ApiModelContainer<APIUIColorPalette> container = new ApiModelContainer<APIUIColorPalette>();
            container.OnSuccess = c => onSuccess?.Invoke(c.Model as APIUIColorPalette);
            container.OnError = c => onError?.Invoke(c.Error);
        }

        public static void SetCurrent(string id, Action onSuccess = null, Action<string> onError = null)
        {
            ApiModelContainer<APIUIColorPalette> container = new ApiModelContainer<APIUIColorPalette>();
            container.OnSuccess = c => onSuccess?.Invoke();
            container.OnError = c => onError?.Invoke(c.Error);

            Dictionary<string, Token> data = new Dictionary<string, Token>
            {
                { "id", id }
            };
            onSuccess?.Invoke();
        }

        /// <summary>
        /// Overwrites the id along with every other field, so this instance takes on the source
        /// palette's identity.
        /// </summary>
        public void Update(APIUIColorPalette target)
        {
            this.id = target.id;
            this.ownerId = target.ownerId;
            this.name = target.name;
            this.highlights = target.highlights;
            this.icons = target.icons;
            this.buttons = target.buttons;
            this.backgrounds = target.backgrounds;
            this.text = target.text;
            this.subtext = target.subtext;
        }

        /// <summary>
        /// Static, so saved palettes are shared by all callers and last for the process lifetime.
        /// </summary>
        private static Dictionary<string, APIUIColorPalette> _fakeApi = new Dictionary<string, APIUIColorPalette>();
    }
}
