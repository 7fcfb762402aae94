/*
 * Shows generator part images in a row up to a requested part number and hides the rest,
 * optionally lighting a "new" marker on the last visible part. Each entry of the serialized array
 * groups one part's normal, new and disabled visuals. MakeGenerator returns the activated marker,
 * or null when no marker was requested or none is assigned.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.BoardV2;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;

public class BasementInventoryGeneratorMaker : LanmeLia
{
    public LightCardViewGeneratorPartType[] lightCardImagesForGeneratorPart;

    public GameObject MakeGenerator(int partNumber, bool isNewPart = false, bool disabled = false)
    {
        GameObject newImageObject = null;
        // The part number is capped at the last entry. With three entries, part 5 gives index 2
        // and shows all three, while part 0 shows only the first.
        int index = Math.Min(partNumber, lightCardImagesForGeneratorPart.Length - 1);
        for (int i = 0; i < lightCardImagesForGeneratorPart.Length; i++)
        {
            if (i <= index)
            {
                if (disabled)
                {
                    lightCardImagesForGeneratorPart[i].disabledImage.SetActive(true);
                }
                else
                {
                    lightCardImagesForGeneratorPart[i].image.SetActive(true);
                }
            }
            else
            {
                // Parts past the index lose both their disabled and their normal visual.
                if (lightCardImagesForGeneratorPart[i].disabledImage.activeSelf)
                {
                    lightCardImagesForGeneratorPart[i].disabledImage.SetActive(false);
                }

                if (lightCardImagesForGeneratorPart[i].image.activeSelf)
                {
                    lightCardImagesForGeneratorPart[i].image.SetActive(false);
                }

            }
        }

        if (isNewPart && lightCardImagesForGeneratorPart[index].newImage != null)
        {
            newImageObject = lightCardImagesForGeneratorPart[index].newImage;
            newImageObject.SetActive(true);
        }

        return newImageObject;
    }

    [Serializable]
    public class LightCardViewGeneratorPartType
    {
        public GameObject image;
        public GameObject newImage;
        public GameObject disabledImage;
    }

}
