using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardMessages
{
    /// <summary>
    /// Show view model for a board message, text and optionally a background image.
    /// Write to owest text object from the prefab.
    /// For pooling, this object has a ReleaseObject mehod (IPoolRelease)
    /// </summary>
    public class BoardMessageViewModel : Base.LanmeLia, IPoolRelease
    {
        private Transform messageImage;
        private Text messageText;
        private bool used;
        
        //running (Tween) animation
        private Sequence sequence;
        private float animDuration = 0.25f;
        private float timeOnScreen = 2f;

        /// <summary>
        /// Stop and remove any running sequenced. Remove used message image and release to object pool.
        /// </summary>
        public void ReleaseObject()
        {
            // The used flag guards against an instance that was never shown. It is never reset
            // here, so later releases of a reused instance still go through.
            if (!used)
            {
                return;
            }

            if (sequence != null)
            {
                // Passing false kills the tween without completing it, so the ReleaseObject
                // callback inside does not run again.
                sequence.Kill(false);
            }

            sequence = null;
            if (messageImage != null)
            {
                // The image is hidden so a pooled instance does not keep a background from an
                // earlier message.
                messageImage.gameObject.SetActive(false);
            }
            
            PoolManager.ReleaseObject(this.gameObject);
        }

        /// <summary>
        /// Show a message with an optional image.
        /// Image should be placed in the hierarchy under child object Images, and should have exactly the same objectId in the BaseConfig.xml SkinParts
        /// For example:
        /// BoardMessage object
        /// -Text  object: containing deepest Text object Language ID
        /// -Images object: 
        ///  --IMAGE_ID_1: background image object for message Id from skin,
        ///  --IMAGE_ID_2: background image object for message Id2 from skin,
        ///  etc 
        /// </summary>
        /// <param name="messageId">ID for the Language instance django translation(can be a lazy translation </param>
        /// <param name="imageId">Background image ObjectId from Skin</param>
        public void Show(string messageId, string imageId = null)
        {
            //background image logic
            if (imageId != null)
            {
                // Looks the image up by name under the Images child. A missing child leaves the
                // text without a background.
                messageImage = transform.Find("Images/" + imageId);
                if (messageImage != null)
                {
                    messageImage.gameObject.SetActive(true);
                }
            }

            //text logic
            if (messageText == null)
            {
                messageText = GetComponentInChildren<Text>();
            }
            used = true;
            messageText.text = Language.Get(messageId, ConfigManager.ConfigMain.projectCode.ToString());
            
            //animation logic - scale to full then scale down
            transform.localScale = new Vector3(0f,0f,0f);
            sequence = DOTween.Sequence();
            sequence.Append(transform.DOScale(Vector3.one, animDuration).SetEase(Ease.Linear)); //animDuration
            sequence.AppendInterval(timeOnScreen);
            sequence.Append(transform.DOScale(Vector3.zero, animDuration).SetEase(Ease.Linear));
            sequence.AppendCallback(ReleaseObject);
            sequence.Play();
        }

        /// <summary>
        /// Hide the message using same animation that is applied on show
        /// </summary>
        public void Hide()
        {
            if (sequence != null)
            {
                // Cuts off the running show sequence so its release callback cannot fire as well
                // as the one below.
                sequence.Kill(false);
            }
            
            sequence = DOTween.Sequence();
            sequence.Append(transform.DOScale(Vector3.zero, animDuration).SetEase(Ease.Linear));
            sequence.AppendCallback(ReleaseObject);
            sequence.Play();
        }
    }
}
