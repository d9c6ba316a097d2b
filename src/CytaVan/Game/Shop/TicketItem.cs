/*
 * Holds one ticket pack offer for display: title, ticket amount, a string exposed as SKU, and sale
 * and best-seller flags, all set once in a constructor and read through getters.
 */
using CytaVan.Common.Domain;
using UnityEngine;
using UnityEngine.Purchasing;

namespace CytaVan.Game.Shop
{
    public class TicketItem : DomainObject
    {
        string _tickets;
        string _sku;
        string _title;
        bool _isBestSeller;
        /// <summary>
        /// IsSale is a bool here, unlike the int in InAppItem.
        /// </summary>
        bool _isSale;

        public TicketItem(string title,
                         string tickets,
                         string money,
                         bool isSale = false,
                         bool isBestSeller = false)
        {
            _title = title;
            _tickets = tickets;
            // The money argument is what SKU returns; with the float constructor it is the price
            // formatted as text.
            _sku = money;
            _isSale = isSale;
            _isBestSeller = isBestSeller;
        }

        public TicketItem(string title,
                            float tickets,
                          float money,
                          bool isSale = false,
                          bool isBestSeller = false)
        {
            _title = title;
            // Ticket counts get a plus sign, e.g. 10 becomes "+10", formatted with the current
            // culture like the price below.
            _tickets = string.Format("+{0}", tickets);
            _sku = string.Format("{0}", money);
            _isSale = isSale;
            _isBestSeller = isBestSeller;
        }

        public string Tickets
        {
            get
            {
                return _tickets;
            }
        }

        public string SKU
        {
            get
            {
                return _sku;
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

        public bool IsSale
        {
            get
            {
                return _isSale;
            }
        }
    }
}
