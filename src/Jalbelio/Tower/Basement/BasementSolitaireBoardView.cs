/*
 * Extends the solitaire board view so that, after the base spawning, any card carrying a light
 * card also gets a pooled light-card view registered in cardToCardView. The light-card prefab is
 * loaded in InitAtStart, so that must run before cards spawn.
 */
using Jalbelio.BoardV2;
using Jalbelio.TelvoZo;
using UnityEngine;

namespace Jalbelio.Tower.Basement
{
    public class BasementSolitaireBoardView : SolitaireBoardView
    {
        protected GameObject lightCardPrefab;  

        protected override void InitAtStart()
        {
            base.InitAtStart();

            lightCardPrefab = ResourceLoader.LoadPrefab("Card", "LightCard");
        }
        
        protected override void SpawnCardPrefab(Card c, GameObject prefab)
        {
            base.SpawnCardPrefab(c, prefab);

            if (c.AsLightCard != null)
            {
                GameObject go = PoolManager.SpawnObject(lightCardPrefab);
                
                CardView view = go.GetComponent<CardView>();

                view.AttachCard(c);
                cardToCardView.Add(c, view);

                // The first light card measured sets cardHeight only if it is still 0 after the
                // base spawn.
                if(cardHeight == 0)
                {
                    RectTransform transform = view.GetComponent<RectTransform>();
                    cardHeight = transform.sizeDelta.y;
                }
            }
        }

        private bool IsBasementActive()
        {
            if(BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive())
            {
                return true;
            }

            return false;
        }
    }
}
