using System;

namespace VRC.Core
{
    /// <summary>
    /// Marks a model property that ApiModel reads from and writes to the JSON of the web API.
    /// The wire key is <see cref="name"/>, or the property name when no name is given; fields are
    /// required unless marked otherwise.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ApiFieldAttribute : Attribute
    {
        public ApiFieldAttribute()
        {
        }

        public ApiFieldAttribute(bool required)
        {
            this.required = required;
        }

        /// <summary>
        /// A reply that lacks a required field fails validation.
        /// </summary>
        public bool required { get; set; } = true;

        /// <summary>
        /// The key on the wire, when it differs from the property name.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Written only by the server: read from replies, never sent.
        /// </summary>
        public bool isApiWritableOnly { get; set; }

        /// <summary>
        /// Written only by admins, so a client never sends it.
        /// </summary>
        public bool isAdminWritableOnly { get; set; }
    }
}
