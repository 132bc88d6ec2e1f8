/*
 * Turns a product's media list into display items, mapping each media type string to an item kind.
 * Category media recurse into their children. With the UseMedicineMediaCategories flag off,
 * categories are flattened into their children with the category label prefixed, and YouTube
 * entries become general items holding a full watch URL. With the flag on, categories keep their
 * children as SubItems.
 */
using System.Collections.Generic;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Util;

namespace SelmeTia.ViewModels.MedicationDetail
{
	public class MediaItem
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Media Media { get; set; }
        public MediaItemType Type { get; set; }
        public MediaItem[] SubItems { get; set; }

        public static MediaItem[] ItemsForProduct(Product product)
        {
			if (product == null)
			{
				return new MediaItem[0];
			}

			// Each media entry may yield zero, one or several items, which are concatenated in
			// order.
			var media = product?.AllMediaItemsForDisplay;
            var items = new List<MediaItem>();

            for (var i = 0; i < media.Count; i++)
            {
                items.AddRange(ItemsForMedia(media[i]));
            }

            return items.ToArray();
        }

        private static List<MediaItem> ItemsForMedia(Media media)
        {
            MediaItemType type;

            switch (media.Type)
            {
                case "customMedicijnKostenSpecific":
                    type = MediaItemType.MedicineCost;
                    break;
                case "image":
                    type = MediaItemType.Image;
                    break;
                case "youtube":
                    type = MediaItemType.Youtube;
                    // With categories off, the video id and sublabel on the Media object itself
                    // are rewritten, not only the item built from it.
                    if (!Feature.UseMedicineMediaCategories)
                    {
                        type = MediaItemType.General;
                        media.Content = $"https://www.youtube.com/watch?v={media.Content}";
                        media.SubLabel = $"{media.SubLabel} (YouTube)";
                    }
                    break;
                case "category":
                    type = MediaItemType.Category;
                    break;
                default:
                    type = MediaItemType.General;
                    break;
            }

            List<MediaItem> subItems = null;

            if (type == MediaItemType.Category)
            {
                subItems = new List<MediaItem>();

                // When flattening, each child label gets the category label in front, so category
                // "A" and child "B" give "A: B". Recursion means nested categories flatten as
                // well.
                foreach (var subMedia in media.SubItems)
                {
                    if (!Feature.UseMedicineMediaCategories)
                    {
                        subMedia.Label = $"{media.Label}: {subMedia.Label}";
                    }

                    subItems.AddRange(ItemsForMedia(subMedia));
                }

                if (!Feature.UseMedicineMediaCategories)
                {
                    // The children replace the category item, so a category with no children
                    // disappears.
                    return subItems;
                }
            }

            return new List<MediaItem>
            {
                new MediaItem
                {
                    // SubItems stays null for every kind except a kept category.
                    Title = media.Label,
                    Subtitle = media.SubLabel,
                    Media = media,
                    Type = type,
                    SubItems = subItems?.ToArray()
                }
            };
        }
    }
}
