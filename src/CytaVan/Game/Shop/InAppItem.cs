/*
 * Plain data holders for shop offers: InAppItem, with gold and price held as display strings, and
 * an abstract SubscriptionItem with two concrete kinds, gold-per-day and multiplier. Values are
 * fixed at construction and read back through getters, and the float overload of InAppItem turns
 * numbers into display strings. SubscriptionItem alone carries changeable state. DurationDays is
 * freely settable, State resets the expiry when set to AVAILABLE and then calls CommitAndNotify
 * from DomainObject, and ExpirationTime only moves later. Subclasses pass their arguments through
 * to the matching base constructor.
 */
using System;
using CytaVan.Common.Domain;
using UnityEngine;
using UnityEngine.Purchasing;

namespace CytaVan.Game.Shop
{
    /// <summary>
    /// One in-app offer with display strings for gold and price; no member changes these after
    /// construction.
    /// </summary>
    public class InAppItem : DomainObject
    {
        string _gold;
        string _money;
        string _title;
        bool _isBestSeller;
        /// <summary>
        /// Unlike the bool IsSale on SubscriptionItem and TicketItem, sale here is an int, passed
        /// through unchanged and defaulting to 0.
        /// </summary>
        int _isSale;

        /// <summary>
        /// Stores the strings exactly as given, so callers supply any prefix or number formatting
        /// themselves.
        /// </summary>
        public InAppItem(string title,
                          string gold,
                          string money,
                          int isSale = 0,
                          bool isBestSeller = false)
        {
            _title = title;
            _gold = gold;
            _money = money;
            _isSale = isSale;
            _isBestSeller = isBestSeller;
        }

        public InAppItem(string title,
                          float gold,
                          float money,
                          int isSale = 0,
                          bool isBestSeller = false)
        {
            _title = title;
            // Gold gets a leading plus sign, e.g. 500 becomes "+500"; the price has no prefix, and
            // both use the current culture's number format, so 4.99 may show as "4.99" or "4,99".
            _gold = string.Format("+{0}", gold);
            _money = string.Format("{0}", money);
            _isSale = isSale;
            _isBestSeller = isBestSeller;
        }

        public string Gold
        {
            get
            {
                return _gold;
            }
        }

        /// <summary>
        /// Returns the price string held in _money.
        /// </summary>
        public string Currency
        {
            get
            {
                return _money;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
        }

        public bool IsBestSeller
        {
            get
            {
                return _isBestSeller;
            }
        }

        public int IsSale
        {
            get
            {
                return _isSale;
            }
        }
    }

    /// <summary>
    /// Base for time-limited offers; the three constructors fill different subsets of fields,
    /// leaving the rest at their defaults (null strings, zero days, the enum's zero value for
    /// state).
    /// </summary>
    public abstract class SubscriptionItem : DomainObject
    {
        protected int _durationDays;
        protected string _sku;
        protected string _type;
        protected string _bondType;
        protected string _desription;
        protected SubscriptionItemState _state;
        protected bool _isBestSeller;
        protected bool _isSale;
        /// <summary>
        /// MinValue means no expiry has been recorded; any real time set through ExpirationTime is
        /// later and so is accepted.
        /// </summary>
        protected DateTime _expirationTime = DateTime.MinValue;

        public SubscriptionItem(string sku,
                                int days)
        {
            _sku = sku;
            _durationDays = days;
        }

        public SubscriptionItem(string type,
                                string bondType,
                                string description,
                                string sku,
                                int days)
        {
            _type = type;
            _bondType = bondType;
            _desription = description;
            _sku = sku;
            _durationDays = days;
        }

        /// <summary>
        /// Fills state and expiry from stored data; DurationDays stays 0 and type, bond type and
        /// description stay null.
        /// </summary>
        public SubscriptionItem(string title,
                                string sku,
                                SubscriptionItemState state,
                                DateTime expirationTime,
                                bool isSale = false,
                                bool isBestSeller = false)
        {
            _sku = sku;
            _state = state;
            _expirationTime = expirationTime;
            _isSale = isSale;
            _isBestSeller = isBestSeller;
        }

        public int DurationDays
        {
            get
            {
                return _durationDays;
            }

            set
            {
                _durationDays = value;
            }
        }

        public string SKU
        {
            get
            {
                return _sku;
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
        }

        public string BondType
        {
            get
            {
                return _bondType;
            }
        }

        public string Description
        {
            get
            {
                return _desription;
            }
        }

        public SubscriptionItemState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Setting the same state again returns here, so CommitAndNotify runs only on an
                // actual change.
                if (_state == value)
                {
                    return;
                }
                _state = value;
                switch (value)
                {
                    // Returning to AVAILABLE clears the expiry back to MinValue, which is also
                    // what lets ExpirationTime accept an earlier time afterwards; the other states
                    // keep it.
                    case SubscriptionItemState.AVAILABLE:
                        _expirationTime = DateTime.MinValue;
                        break;
                    case SubscriptionItemState.UNAVAILABLE:
                        break;
                    case SubscriptionItemState.ACTIVATE:
                        break;
                    default:
                        break;
                }
                CommitAndNotify();
            }
        }

        public DateTime ExpirationTime
        {
            get
            {
                return _expirationTime;
            }
            set
            {
                // Only a later time is stored: with the current expiry at T, a value at or before
                // T is silently ignored, so extensions work but shortening needs a State change to
                // AVAILABLE first.
                if (value.CompareTo(_expirationTime) > 0)
                {
                    _expirationTime = value;
                }
            }
        }

        public bool IsBestSeller
        {
            get
            {
                return _isBestSeller;
            }
        }

        public bool IsSale
        {
            get
            {
                return _isSale;
            }
        }

        public override string ToString()
        {
            // State is printed under the IsValid label, e.g. IsValid=ACTIVATE.
            return string.Format("[SubscriptionItem: DurationDays={0}, SKU={1}, IsValid={2}, ExpirationTime={3}]",
                                 DurationDays,
                                 SKU,
                                 State,
                                 ExpirationTime,
                                 IsBestSeller,
                                 IsSale);
        }
    }

    public class SubscriptionItemGold : SubscriptionItem
    {
        string _goldDaily;

        public SubscriptionItemGold(string type,
                                    string bondType,
                                    string description,
                                    int goldDaily,
                                    string sku,
                                    int days) : base(type, bondType, description, sku, days)
        {
            // The daily amount is stored as plain digits, e.g. 50 becomes "50", without the plus
            // sign InAppItem adds to gold.
            _goldDaily = string.Format("{0}", goldDaily);
        }

        public string GoldDaily
        {
            get
            {
                return _goldDaily;
            }
        }

        public override string ToString()
        {
            return string.Format("[SubscriptionItem: GoldDaily={0}, DurationDays={1}, SKU={2}, IsValid={3}, ExpirationTime={4}]",
                                 GoldDaily,
                                 DurationDays,
                                 SKU,
                                 State,
                                 ExpirationTime,
                                 IsBestSeller,
                                 IsSale);
        }
    }

    /// <summary>
    /// Multiplier offers add no fields; both constructors forward to the base.
    /// </summary>
    public class SubscriptionItemMultiplier : SubscriptionItem
    {
        public SubscriptionItemMultiplier(string sku,
                                          int days) : base(sku, days)
        {
        }

        public SubscriptionItemMultiplier(string type,
                                    string bondType,
                                    string description,
                                    string sku,
                                    int days) : base(type, bondType, description, sku, days)
        {
        }
    }
}
