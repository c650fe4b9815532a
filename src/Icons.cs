using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace ProperSaveMultiSave
{
    // Shows the icon of an inventory item given only its saved index.
    internal static class Icons
    {
        // Icons loaded already.
        private static readonly Dictionary<string, Sprite> loaded = new Dictionary<string, Sprite>();

        // Images waiting for an icon that is loading.
        private static readonly Dictionary<string, (AssetOrDirectReference<Sprite>, List<Image>)> loading = new Dictionary<string, (AssetOrDirectReference<Sprite>, List<Image>)>();

        // Sets the icon of an item on an image.
        public static void SetItem(Image image, ItemIndex item)
        {
            ItemDef definition = ItemCatalog.GetItemDef(item);
            if (definition)
            {
                Set(image, definition.pickupIconSpriteReference, definition.pickupIconSprite);
            }
        }

        // Sets the icon of an equipment on an image.
        public static void SetEquipment(Image image, EquipmentIndex equipment)
        {
            EquipmentDef definition = EquipmentCatalog.GetEquipmentDef(equipment);
            if (definition)
            {
                Set(image, definition.pickupIconSpriteReference, definition.pickupIconSprite);
            }
        }

        // Sets the small selected icon of an artifact on an image.
        public static void SetArtifact(Image image, ArtifactIndex artifact)
        {
            ArtifactDef definition = ArtifactCatalog.GetArtifactDef(artifact);
            if (definition)
            {
                Set(image, definition.smallIconSelectedReference, definition.smallIconSelectedSprite);
            }
        }

        // Shows an icon, hiding the image while it's not there.
        private static void Set(Image image, AssetReferenceT<Sprite> reference, Sprite direct)
        {
            // The asset GUID keys both caches; without a valid reference the direct sprite is
            // used.
            string key = reference != null && reference.RuntimeKeyIsValid() ? reference.AssetGUID : null;
            if (key == null)
            {
                Show(image, direct);  // Mods add their own icons this way.
                return;
            }

            // Loaded icons are kept for the rest of the session and are never removed.
            if (loaded.TryGetValue(key, out Sprite sprite))
            {
                Show(image, sprite);
                return;
            }

            image.enabled = false;
            // A second request for an icon that is still loading joins the wait instead of loading
            // it again.
            if (loading.TryGetValue(key, out (AssetOrDirectReference<Sprite>, List<Image>) pending))
            {
                pending.Item2.Add(image);
                return;
            }

            List<Image> waiting = new List<Image> { image };
            // The entry has to exist before the request, because the callback can run inside
            // GetNewInstance itself and then finds and fills this list.
            loading[key] = (null, waiting);

            AssetOrDirectReference<Sprite> request = AssetOrDirectReference<Sprite>.GetNewInstance(
                reference,
                true,
                direct,
                done =>
                {
                    loaded[key] = done;
                    if (loading.TryGetValue(key, out (AssetOrDirectReference<Sprite>, List<Image>) list))
                    {
                        foreach (Image waiter in list.Item2)
                        {
                            Show(waiter, done);
                        }
                        // Cleared so images already shown are not set again through this entry.
                        list.Item2.Clear();
                    }
                },
                null);

            // If the callback already ran during GetNewInstance, nothing is left waiting. Either
            // way the request stays referenced in the dictionary.
            if (loaded.ContainsKey(key))
            {
                loading[key] = (request, new List<Image>());
            }
            else
            {
                loading[key] = (request, waiting);
            }
        }

        // Puts a sprite into an image that may be gone already.
        private static void Show(Image image, Sprite sprite)
        {
            // The image may have been destroyed while its icon loaded, for example when the popup
            // closed.
            if (!image)
            {
                return;
            }
            image.sprite = sprite;
            image.enabled = sprite;  // Hidden when there is no icon to show.
        }
    }
}
