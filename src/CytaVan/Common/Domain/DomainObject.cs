/*
 * Base for domain models: each instance gets a fresh GUID string Id at construction, excluded from
 * JSON, on top of observer support.
 */
using System;
using CytaVan.Common.Domain.Observer;
using Newtonsoft.Json;


namespace CytaVan.Common.Domain
{
    public class DomainObject : Observable
    {
        private string _id;
        [JsonIgnore]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public DomainObject()
        {
            _id = Guid.NewGuid().ToString();
        }
    }
}
