/*
 * Pays out a gold subscription in installments, keeping its state in PlayerPrefs under the base
 * prefixes joined with the item SKU. SetSubsciptionItem must come before Init or any other call,
 * because every key uses _subscriptionItem.SKU. A purchase writes the schedule, grants one payout
 * at once and rebuilds the context. Init and resuming from a pause grant any payouts whose time
 * has already passed. When no payouts remain, ResolveSubscription zeros the stored values and
 * notifies listeners.
 */
using System;
using System.Collections;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Domain.App;
using UnityEngine;
using CytaVan.Game.Shop;

namespace CytaVan.InAppPurchases
{
    public class SubscriptionControllerGold : SubscriptionController
    {
        private SubscriptionItemGold _subscriptionItem;
        private Wallet wallet;
        private SubscriptionContextGold _activSubContext;

        public override CytaVan.Game.Shop.SubscriptionItem Item
        {
            get
            {
                return _subscriptionItem;
            }
        }

        public SubscriptionContextGold ActiveSubContext
        {
            get
            {
                return _activSubContext;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the item is not a SubscriptionItemGold.
        /// </summary>
        public override void SetSubsciptionItem(CytaVan.Game.Shop.SubscriptionItem subItem)
        {
            this._subscriptionItem = (SubscriptionItemGold)subItem;
        }

        public override void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                WaitAddGold(false);
            }
            else
            {
                // Missed payouts are granted first, so donePay is current before CheckFuturePay
                // decides whether any payouts remain.
                CheckMissedPay();
                CheckFuturePay();
            }
        }

        public override void Init()
        {
            InitSubscription();
            CheckMissedPay();
            CheckFuturePay();
        }

        /// <summary>
        /// validThru is compared against a Unix timestamp in seconds, so periodSub is the number of
        /// seconds from now until validThru. For example, validThru 2592000 seconds ahead with
        /// DurationDays 30 gives a periodPay of 86400.
        /// </summary>
        public override void OnSubscriptionPurchased(int validThru)
        {
            WaitAddGold(false);

            // Runs first to zero any earlier stored schedule for this SKU and raise
            // OnResolveSubscription before the new values are written.
            ResolveSubscription();
            string nameSub = _subscriptionItem.SKU;
            DateTime dateStart = DateTime.Now;
            int periodSub,
                countPay = _subscriptionItem.DurationDays,
                donePay = 0;

            periodSub = validThru - (int)WWWUtils.ConvertToTimestamp(dateStart);

            Debug.LogFormat("SubscriptionControllerGold::OnSubscriptionPurchased validThru {0} ({1}); Date Start {2} ({3}); PeriodSub {4}",
                        validThru,
                        WWWUtils.UnixTimeStampToDateTime(validThru),
                        (int)WWWUtils.ConvertToTimestamp(dateStart), dateStart,
                        periodSub);

            PlayerPrefs.SetString(SUBSCRIPTION_NAME_MASK + _subscriptionItem.SKU, nameSub);
            PlayerPrefs.SetInt(SUBSCRIPTION_PERIOD_MASK + _subscriptionItem.SKU, periodSub);
            PlayerPrefs.SetInt(SUBSCRIPTION_DURATION_MASK + _subscriptionItem.SKU, countPay);
            PlayerPrefs.SetInt(SUBSCRIPTION_WORKSDAY_MASK + _subscriptionItem.SKU, donePay);
            PlayerPrefs.SetInt(SUBSCRIPTION_STARTDATE_MASK + _subscriptionItem.SKU, (int)WWWUtils.ConvertToTimestamp(dateStart));

            PlayerPrefs.Save();

            // The first payout is granted immediately but donePay stays 0, so donePay counts only
            // the payouts after this one. uint.Parse throws if GoldDaily is not a non-negative
            // integer string.
            AddGold(uint.Parse(_subscriptionItem.GoldDaily));
            InitSubscription();
            CheckFuturePay();
        }

        /// <summary>
        /// Rebuilds the context from PlayerPrefs, reading missing keys as 0 or an empty string. It
        /// then copies the end date onto the item and sets it to ACTIVATE while payouts remain, or
        /// AVAILABLE otherwise.
        /// </summary>
        private void InitSubscription()
        {
            string nameSub = PlayerPrefs.GetString(SUBSCRIPTION_NAME_MASK + _subscriptionItem.SKU, string.Empty);
            _activSubContext = new SubscriptionContextGold(
                this._subscriptionItem,
                nameSub,
                WWWUtils.UnixTimeStampToDateTime(PlayerPrefs.GetInt(SUBSCRIPTION_STARTDATE_MASK + _subscriptionItem.SKU, 0)),
                PlayerPrefs.GetInt(SUBSCRIPTION_PERIOD_MASK + _subscriptionItem.SKU, 0),
                PlayerPrefs.GetInt(SUBSCRIPTION_DURATION_MASK + _subscriptionItem.SKU, 0),
                PlayerPrefs.GetInt(SUBSCRIPTION_WORKSDAY_MASK + _subscriptionItem.SKU, 0));

            _activSubContext.sItem.ExpirationTime = _activSubContext.dateEnd;

            if (_activSubContext.donePay < _activSubContext.countPay)
            {
                _activSubContext.sItem.State = SubscriptionItemState.ACTIVATE;
            }
            else
            {
                _activSubContext.sItem.State = SubscriptionItemState.AVAILABLE;
            }
        }

        /// <summary>
        /// The empty-name check skips the zeroed context left by ResolveSubscription, whose
        /// periodPay of 0 would otherwise be the divisor below.
        /// </summary>
        private void CheckMissedPay()
        {
            if (_activSubContext != null && _activSubContext.nameSub != string.Empty)
            {
                if (_activSubContext.donePay < _activSubContext.countPay)
                {
                    // The number of payouts still due is the whole periods left before dateEnd,
                    // plus one, plus those already done. For example, with 30 daily payouts, 2.5
                    // days after the start there are 27 whole periods left, giving 27 + 1 + 0 =
                    // 28, so 2 missed payouts are granted.
                    int remainingPay = (int)(_activSubContext.dateEnd - DateTime.Now).TotalSeconds / _activSubContext.periodPay + 1 + _activSubContext.donePay;
                    int missingPay = _activSubContext.countPay - remainingPay;

                    for (int i = 0; i < missingPay; i++)
                    {
                        AddGold(uint.Parse(((SubscriptionItemGold)_activSubContext.sItem).GoldDaily));
                        _activSubContext.donePay++;
                        // donePay is saved after each payout, so an interrupted loop does not
                        // grant the same payout again on the next check.
                        PlayerPrefs.SetInt(SUBSCRIPTION_WORKSDAY_MASK + _subscriptionItem.SKU, _activSubContext.donePay);
                        PlayerPrefs.Save();
                    }
                }
                else
                {
                    // With every payout done, the stored schedule is zeroed and listeners are told
                    // the subscription has ended.
                    ResolveSubscription();
                }
            }
        }

        private void CheckFuturePay()
        {
            // Uses the same empty-name guard as CheckMissedPay. With payouts left it calls
            // WaitAddGold(true); otherwise it resolves the subscription.
            if (_activSubContext != null && _activSubContext.nameSub != string.Empty)
            {
                if (_activSubContext.donePay < _activSubContext.countPay)
                {
                    WaitAddGold(true);
                }
                else
                {
                    ResolveSubscription();
                }
            }
        }

        /// <summary>
        /// The amount is cast to int and sent to PlayFabManager with no callback, so the grant is
        /// not confirmed here.
        /// </summary>
        private void AddGold(uint count)
        {
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SendGolds((int)count, null);
        }

        /// <summary>
        /// Marks the item AVAILABLE and zeros every stored key for this SKU. It then rebuilds the
        /// context from those zeroed values, leaving an empty name that the Check methods skip, and
        /// raises the base event last.
        /// </summary>
        protected override void ResolveSubscription()
        {
            if (_activSubContext != null)
            {
                _activSubContext.sItem.State = SubscriptionItemState.AVAILABLE;
            }
            //Clear all values from subscription
            PlayerPrefs.SetString(SUBSCRIPTION_NAME_MASK + _subscriptionItem.SKU, string.Empty);
            PlayerPrefs.SetInt(SUBSCRIPTION_PERIOD_MASK + _subscriptionItem.SKU, 0);
            PlayerPrefs.SetInt(SUBSCRIPTION_DURATION_MASK + _subscriptionItem.SKU, 0);
            PlayerPrefs.SetInt(SUBSCRIPTION_WORKSDAY_MASK + _subscriptionItem.SKU, 0);
            PlayerPrefs.SetInt(SUBSCRIPTION_STARTDATE_MASK + _subscriptionItem.SKU, 0);
            PlayerPrefs.Save();

            InitSubscription();

            base.ResolveSubscription();
        }

        private IEnumerator WaitToAddGold()
        {
            int periodToNextPay = Convert.ToInt32(_activSubContext.dateStart.AddSeconds(Convert.ToDouble((_activSubContext.donePay + 1) * _activSubContext.periodPay)).Subtract(DateTime.Now).TotalSeconds);
            yield return new WaitForSeconds(periodToNextPay);

            AddGold(uint.Parse(((SubscriptionItemGold)_activSubContext.sItem).GoldDaily));
            _activSubContext.donePay++;
            PlayerPrefs.SetInt(SUBSCRIPTION_WORKSDAY_MASK + _subscriptionItem.SKU, _activSubContext.donePay);
            PlayerPrefs.Save();

            CheckFuturePay();
        }

        private void WaitAddGold(bool isStart)
        {
        }
    }
}
