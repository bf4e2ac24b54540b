/*
 * Models an image submitted to a group gallery, with its approval state and submitter. Most API
 * fields have protected setters, so outside code can only read them. fileId has a public setter
 * and is backed by the protected _fileId. file is settable by any caller and has no ApiField mark.
 * The SortOrder and SortHeading enums are not used inside this type.
 */
using System;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    public class ApiGroupGalleryImage : ApiModel
    {
        protected string _fileId;

        public enum SortOrder
        {
            Ascending,
            Descending
        }

        public enum SortHeading
        {
            None,
            Order
        }

        [ApiField]
        public string name { get; protected set; }

        [ApiField]
        public string groupId { get; protected set; }

        [ApiField]
        public string galleryId { get; protected set; }

        [ApiField]
        public string fileId
        {
            get
            {
                return _fileId;
            }
            set
            {
                _fileId = value;
            }
        }

        [ApiField]
        public string imageUrl { get; protected set; }

        [ApiField]
        public DateTime createdAt { get; protected set; }

        [ApiField]
        public bool approved { get; protected set; }

        [ApiField]
        public DateTime approvedAt { get; protected set; }

        [ApiField]
        public string approvedByUserId { get; protected set; }

        [ApiField]
        public string submittedByUserId { get; protected set; }

        public ApiFile file { get; set; }
    }
}
