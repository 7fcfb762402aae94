/*
 * Shows a Facebook login or logout button in a modal slot and swaps it as the login state changes.
 * Attachment begins at Start or after the modal's in-animation, depending on attachButtonAtStart:
 * it subscribes to login outcomes and waits for the FacebookManager, whose login state picks which
 * prefab is requested through SlotChannel.AttachPrefab. A click publishes FacebookButtonPressed,
 * calls the manager and returns the button to its pool; the resulting Login, Logout or LoginFailed
 * event attaches the other button after a one-second tween. Modal detach releases the shown
 * button, drops all listeners and sets closed, which blocks later attaches.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using static Jalbelio.Events.FacebookChannel;
using static Jalbelio.Events.ModalChannel;
using DG.Tweening;
using UnityEngine;

public class FacebookButtonModalAttacher : LanmeLia, IModalEventListener
{
    /// <summary>
    /// Set only by the provider listener in AttachFacebookButton; the click handlers throw if they
    /// run before it arrives.
    /// </summary>
    private FacebookManager fbManager;

    /// <summary>
    /// When false, attachment waits for AtModalInAnimationFinished instead of Start.
    /// </summary>
    public bool attachButtonAtStart = true;
    public string skinSlug = "MainMenuExtras";
    public string loginResourceSlug = "FacebookLogin";
    public string logoutResourceSlug = "FacebookLogout";
    
    /// <summary>
    /// Most recent button returned to a slot setup callback; AtModalDetach releases it to its pool.
    /// </summary>
    protected GameObject activeButton = null;

    /// <summary>
    /// Once true, the attach methods and login event handlers return at once, so tween callbacks
    /// that fire after detach attach nothing.
    /// </summary>
    protected bool closed = false;

    private void Start()
    {
        if (attachButtonAtStart)
        {
            AttachFacebookButton();
        }
    }
    #region JALBELIO_MODAL_LISTENER

    public void AtModalAttach(AtModalAttach e) { }

    public void AtModalShow(AtModalShow e) { }

    public void AtModalClickOverlay(AtModalClickOverlay e) { }

    public void AtModalClickClose(AtModalTouchClose e) { }

    public void AtModalHide(AtModalHide e) { }

    public void AtModalDetach(AtModalDetach e) {
        // A button without an IPoolRelease component is left in place.
        if (activeButton != null)
        {
            IPoolRelease pooler = activeButton.GetComponent<IPoolRelease>();
            if (pooler != null)
            {
                pooler.ReleaseObject();
            }
        }

        // Setting closed after unsubscribing also stops any pending one-second sequence from
        // attaching a new button.
        EventBus.Instance.RemoveAllListeners(this);
        closed = true;
    }

    public void AtModalEnter(AtModalEnter e) { }

    public void AtModalExit(AtModalExit e) { }


    public void AtModalInAnimationFinished(AtModalInAnimationFinished e) {
        if (!attachButtonAtStart)
        {
            AttachFacebookButton();
        }

    }

    public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) { }

    #endregion


    void AttachFacebookButton()
    {
        EventBus.Instance.AddListener<Login>(this, AtFacebookLogin);
        EventBus.Instance.AddListener<Logout>(this, AtFacebookLogout);
        EventBus.Instance.AddListener<LoginFailed>(this, AtFacebookLoginFailed);
        // Logged in with data gets the logout button; every other state gets the login button.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FacebookManager>>(this, (e) => {
            fbManager = e.instance;
            if (fbManager.isLoggedInAndHasData())
            {
                AttachLogoutButton();
            }
            else
            {
                AttachLoginButton();
            }
        });

    }

    void AttachLoginButton()
    {
        if (closed) return;

        // Requests the login prefab named by skinSlug and loginResourceSlug, passing this game
        // object; the setup callback receives the instance, or null, which it ignores.
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab(skinSlug, loginResourceSlug, "facebook_button_login", new SlotChannel.CustomModalSetup((GameObject loginGO) =>
        {
            if (loginGO == null)
            {
                return;
            }
            loginGO.SetActive(true);
            var button = loginGO.GetComponent<UnityEngine.UI.Button>();
            if(button == null)
            {
                return;
            }
            // Raises FacebookButtonPressed with false for login, then starts login and releases
            // the button; a missing fbManager throws before either happens.
            button.onClick.AddListener(() =>
            {
                EventBus.Instance.Publish(new FacebookButtonPressed(false));
                if (fbManager == null)
                {
                    throw new UnityException("fbManager is null in profile menu");
                }
                DoLogin();
                loginGO.GetComponent<IPoolRelease>().ReleaseObject();
            });

            // Recorded only when a Button component was found; a null instance or one without
            // Button leaves activeButton unchanged.
            activeButton = loginGO;
        }
        ), gameObject, true));
    }

    private void DoLogin()
    {
        fbManager.LoginFB();
    }

    void AttachLogoutButton()
    {
        if (closed) return;

        // Same flow as the login button with the logout prefab, except that a null instance and a
        // missing IPoolRelease are logged as errors.
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab(skinSlug, logoutResourceSlug, "facebook_button_logout", new SlotChannel.CustomModalSetup((GameObject logoutGO) =>
        {
            if (logoutGO == null)
            {
                Debug.LogError("logoutGO is null after attach");
                return;
            }
            logoutGO.SetActive(true);
            var button = logoutGO.GetComponent<UnityEngine.UI.Button>();
            button.onClick.AddListener(() =>
            {
                EventBus.Instance.Publish(new FacebookButtonPressed(true));
                if (logoutGO == null)
                {
                    Debug.LogError("logoutGO is null after pressing it.");
                    return;
                }
                if (fbManager == null)
                {
                    throw new UnityException("fbManager is null in profile menu");
                }

                DoLogout();
                IPoolRelease pooler = logoutGO.GetComponent<IPoolRelease>();
                if(pooler == null)
                {
                    Debug.LogError("logoutGO missing IPoolRelease");
                } else
                {
                    pooler.ReleaseObject();
                }
                
            });

            activeButton = logoutGO;
        }
        ), gameObject, true));
    }

    private void DoLogout()
    {
        fbManager.Logout();
    }

    public void AtFacebookLogin(Login e)
    {
        if (closed) return;

        // Waits one second before attaching; the modal may detach meanwhile, which
        // AttachLogoutButton checks through closed.
        Sequence s = DOTween.Sequence();
        s.AppendInterval(1.0f);
        s.AppendCallback(() =>
        {
            AttachLogoutButton();
        });
        s.Play();
    }

    public void AtFacebookLogout(Logout e)
    {
        if (closed) return;

        Sequence s = DOTween.Sequence();
        s.AppendInterval(1.0f);
        s.AppendCallback(() =>
        {
            AttachLoginButton();
        });
        s.Play();
    }

    /// <summary>
    /// A failed login restores the login button the same way a logout does.
    /// </summary>
    public void AtFacebookLoginFailed(LoginFailed e)
    {
        if (closed) return;

        Sequence s = DOTween.Sequence();
        s.AppendInterval(1.0f);
        s.AppendCallback(() =>
        {
            AttachLoginButton();
        });
        s.Play();
    }

}
