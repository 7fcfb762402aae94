/*
 * Keeps one currency's amount and a companion timestamp in MHPlayerPrefs under keys chosen by the
 * subclass, and serves reads and writes that arrive as EventBus events. Each write goes through
 * SetCurrencyQuantityAndTimestamp. It stores the amount only when the incoming timestamp is not
 * older than the stored one minus 1, then saves timestamp + 1 and publishes
 * CurrencyQuantityHasBeenUpdated. Timestamps are ITimestampManager's server time, or 0 before that
 * manager arrives. Nothing is registered until AttachListeners runs.
 */
using System;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.TimestampManager;
using UnityEngine;

namespace Jalbelio.Currencies
{
    /// <summary>
    /// Base class for managing a currency with timestamp control, preventing exploit of giving currency after moving clock forward on device.
    /// </summary>
    public abstract class CurrencyWithTimestampManager<T> : BelriLin where T : Jalbelio.Currencies.Currency
    {
        protected CILManager cilManager;
        protected ITimestampManager timestampManager;

        /// <summary>
        /// GetAvailableCurrency sets this to true when the timestamp key is absent. It is cleared
        /// once TrySetFirstTimeRunningTimestamp writes the first server timestamp.
        /// </summary>
        protected bool hasTimestampAtSessionStart;

        protected CurrencyWithTimestampManager()
        {
        }

        protected abstract CurrencyName GetCurrencyName();

        protected abstract string GetCurrencyKey();

        protected abstract string GetCurrencyTimestampKey();

        protected abstract int GetStartingAmount();

        /// <summary>
        /// Both provider handlers call AfterManagerReceived, so the first-time timestamp step runs
        /// after whichever manager arrives second.
        /// </summary>
        protected virtual void AttachListeners()
        {
            EventBus.Instance.AddListener<CurrenciesChannel.CheckAvailableCurrency<T>>(this, AtVerifyCurrency);
            EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<T>>(this, AtUpdateCurrency);
            EventBus.Instance.AddListener<CurrenciesChannel.GetAvailableCurrency<T>>(this, AtGetCurrency);

            EventBus.Instance.AddListener<CurrenciesChannel.GetAvailableCurrencyByName>(this, AtGetCurrencyByName);
            EventBus.Instance.AddListener<CurrenciesChannel.SetAvailableCurrencyByName>(this, AtSetCurrencyByName);
            EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyByName>(this, AtUpdateCurrencyByName);

            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, AtResetDeviceFlags);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (e) =>
            {
                cilManager = e.instance;
                AfterManagerReceived();
            });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ITimestampManager>>(this, (e) =>
            {
                timestampManager = e.instance;
                AfterManagerReceived();
            });
        }

        private void AfterManagerReceived()
        {
            if (timestampManager == null || cilManager == null)
            {
                return;
            }

            TrySetFirstTimeRunningTimestamp();
        }

        /// <summary>
        /// Disk values 0 to 2 mean no timestamp, a reset, or one written while the server time was
        /// 0 or 1. Here the server time is stored as is, without the +1 that normal writes add.
        /// </summary>
        private void TrySetFirstTimeRunningTimestamp()
        {
            if (GetCurrentTimestampFromDisk() <= 2 &&
                hasTimestampAtSessionStart)
            {
                Log("Setting timestamp for the first time!");
                hasTimestampAtSessionStart = false;
                MHPlayerPrefs.SetPref(GetCurrencyTimestampKey(), timestampManager.GetServerTimestamp());
            }
        }

        # region EventHandles

        private void AtVerifyCurrency(CurrenciesChannel.CheckAvailableCurrency<T> e)
        {
            if (e.callback != null)
            {
                e.callback(CheckAvailableCurrency());
            }
            else
            {
                CheckAvailableCurrency();
            }
        }

        /// <summary>
        /// Adds the signed quantity. The callback receives the new amount with the live server
        /// timestamp, while AtGetCurrency reports the timestamp stored on disk.
        /// </summary>
        private void AtUpdateCurrency(CurrenciesChannel.UpdateCurrencyQuantity<T> updateEv)
        {
            int quantity = updateEv.quantity;
            AddCurrency(quantity,
                    updateEv.source);

            if (updateEv.callback != null)
            {
                updateEv.callback(GetAvailableCurrency(), GetCurrentTimestamp());
            }
        }

        private void AtGetCurrency(CurrenciesChannel.GetAvailableCurrency<T> getEv)
        {
            getEv.callback(GetAvailableCurrency(), GetCurrentTimestampFromDisk());
        }

        private void AtGetCurrencyByName(CurrenciesChannel.GetAvailableCurrencyByName ev)
        {
            if (ev.currency == GetCurrencyName() &&
                ev.callback != null)
            {
                ev.callback(GetAvailableCurrency(),
                        GetCurrentTimestampFromDisk());
            }
        }

        /// <summary>
        /// Overwrites instead of adding: negative amounts clamp to 0 and oldQuantity is reported as
        /// 0. The caller's timestamp decides whether the validity check accepts the write.
        /// </summary>
        private void AtSetCurrencyByName(CurrenciesChannel.SetAvailableCurrencyByName ev)
        {
            if (ev.currency == GetCurrencyName())
            {
                int quantity = Mathf.Max(0, ev.quantity);
                SetCurrencyQuantityAndTimestamp(0, quantity, ev.timestamp, ev.source);
            }
        }

        /// <summary>
        /// Turns a by-name update into the typed UpdateCurrencyQuantity&lt;T&gt; event with no
        /// callback, so AtUpdateCurrency applies the change. The optional animation event is
        /// published first.
        /// </summary>
        private void AtUpdateCurrencyByName(CurrenciesChannel.UpdateCurrencyByName ev)
        {
            if (ev.currency == GetCurrencyName())
            {
                if (ev.withAnimation)
                {
                    EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<T>(ev.animationStartPos));
                }

                EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<T>(ev.quantity,
                        ev.updateSource, null));
            }
        }

        #endregion
        
        #region Handle Methods

        /// <summary>
        /// Checks to see if the player still has currency available and returns if it has.
        /// Otherwise calls CheckAvailableCurrencyFailed.
        /// </summary>
        private bool CheckAvailableCurrency()
        {
            int availableCurrency = GetAvailableCurrency();
            if (availableCurrency > 0)
            {
                return true;
            }

            CheckAvailableCurrencyFailed();
            return false;
        }

        protected virtual void CheckAvailableCurrencyFailed()
        {
        }
        
        /// <summary>
        /// Applies a CIL document's amount and timestamp only when it has both for this currency.
        /// On an identity switch or a changed cilID, the disk timestamp is zeroed first so that an
        /// older document timestamp is still accepted. For example, disk 5001 and document 3000
        /// fail 3000 &gt;= 5000, but after the reset 3000 &gt;= -1 passes. The null checks guard
        /// only the cilID comparison, because &amp;&amp; binds tighter than ||.
        /// </summary>
        private void AtResetDeviceFlags(CilEventChannel.ResetDeviceFlags e)
        {
            int newNumber = e.newCilDocument.GetCurrency(GetCurrencyName());
            int newTimestamp = e.newCilDocument.GetCurrencyTimestamp(GetCurrencyName());

            if (e.newCilDocument.HasCurrency(GetCurrencyName()))
            {
                if (e.newCilDocument.HasCurrencyTimestamp(GetCurrencyName()))
                {
                    Log("AtResetDeviceFlags HasCurrencyTimestamp true");
                    if (e.isFromIdentitySwitch ||
                        e.newCilDocument != null &&
                        e.oldCilDocument != null &&
                        e.newCilDocument.cilID != e.oldCilDocument.cilID)
                    {
                        ResetTimestampOnDisk();
                    }
                    
                    SetCurrencyQuantityAndTimestamp(0, newNumber, newTimestamp, CurrencyUpdateSource.CIL);
                }
                else
                {
                    Log("AtResetDeviceFlags HasCurrencyTimestamp false");
                }
            }
        }

        /// <summary>
        /// The total is clamped at 0, and oldQuantity is derived as total minus quantity. 10 plus 5
        /// stores 15 with old 10, while 3 minus 5 stores 0 and reports old 5.
        /// </summary>
        protected void AddCurrency(int quantity, CurrencyUpdateSource source)
        {
            int totalAfterAdding = GetAvailableCurrency();

            totalAfterAdding += quantity;
            totalAfterAdding = Mathf.Max(0, totalAfterAdding);

            SetCurrencyQuantityAndTimestamp(totalAfterAdding - quantity, totalAfterAdding, GetCurrentTimestamp(), source);
        }

        /// <summary>
        /// Reading also flags a missing timestamp key. A stored -1 means no amount yet. The
        /// starting amount, clamped at 0, is then written with source StartingAmount and returned
        /// even if the timestamp check rejects that write.
        /// </summary>
        public int GetAvailableCurrency()
        {
            if (!MHPlayerPrefs.HasKey(GetCurrencyTimestampKey()))
            {
                hasTimestampAtSessionStart = true;
            }

            int availableCurrency = GetCurrencyFromStorage();
            if (availableCurrency == -1)
            {
                int startingAmount = Mathf.Max(0, GetStartingAmount());
                SetCurrencyQuantityAndTimestamp(0, startingAmount, GetCurrentTimestamp(), CurrencyUpdateSource.StartingAmount);
                return startingAmount;
            }

            return availableCurrency;
        }

        /// <summary>
        /// Overrides must return -1 for a missing amount, because GetAvailableCurrency seeds the
        /// starting amount on that value.
        /// </summary>
        protected virtual int GetCurrencyFromStorage()
        {
            return MHPlayerPrefs.GetPref(GetCurrencyKey(), -1);
        }

        private void ResetTimestampOnDisk()
        {
            MHPlayerPrefs.SetPref(GetCurrencyTimestampKey(), 0);
        }

        /// <summary>
        /// The stored value is the last accepted timestamp plus 1, so any timestamp at least equal
        /// to the last accepted one passes. A write at 1000 stores 1001; later 1000 passes, while
        /// 999 is dropped without notice.
        /// </summary>
        protected virtual bool IsTimestampValid(int newTimestamp, int currentTimestamp)
        {
            return newTimestamp >= currentTimestamp - 1;
        }

        protected virtual void SetCurrencyOnStorage(int quantity)
        {
            MHPlayerPrefs.SetPref(GetCurrencyKey(), quantity);
        }

        /// <summary>
        /// Publishing happens after both prefs are written, and a listener's exception is only
        /// logged, so the stored values stand either way. A rejected timestamp writes and publishes
        /// nothing.
        /// </summary>
        protected void SetCurrencyQuantityAndTimestamp(int oldQuantity, int newQuantity, int timestamp, CurrencyUpdateSource source)
        {
            int currentTimestamp = GetCurrentTimestampFromDisk();
            if (IsTimestampValid(timestamp, currentTimestamp))
            {
                SetCurrencyOnStorage(newQuantity);
                MHPlayerPrefs.SetPref(GetCurrencyTimestampKey(), (timestamp + 1));
                try
                {
                    EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityHasBeenUpdated<T>(oldQuantity, newQuantity, source));
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Returns 0 until the timestamp manager has been received. Once a real server time is on
        /// disk, writes stamped 0 fail the validity check.
        /// </summary>
        protected int GetCurrentTimestamp()
        {
            if (timestampManager != null)
            {
                return timestampManager.GetServerTimestamp();
            }

            return 0;
        }

        private int GetCurrentTimestampFromDisk()
        {
            return MHPlayerPrefs.GetPref(GetCurrencyTimestampKey(), 0);
        }

        #endregion
    }
}
