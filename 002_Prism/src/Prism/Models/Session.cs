/*
 * Observable session model holding user and device identity, device keys, access tokens with their
 * lifetime, a channel URI and the current device. Each setter raises a change notification only
 * when the value actually changes. Merge folds another session in under field-specific rules.
 * Clone builds its copy by merging into a fresh instance, so the same rules govern both.
 */
using Prism.Models.Core;
using System;

namespace Prism.Models
{
    public class Session : Model, IMergeable<Session>, ICloneable<Session>
    {
        private string userId;
        private string deviceId;
        private string deviceKey;
        private string deviceSecurityCodeKey;
        private string accessToken;
        private string partnerAccessToken;
        private int expiresIn;
        private string channelUri;
        private bool isTestUser;
        private Device currentDevice;
        private bool detailed;

        public Session()
        {
        }

        /// <summary>
        /// Every property follows this pattern of compare, assign, then notify, so assigning an
        /// equal value raises no notification.
        /// </summary>
        public string UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                if (this.userId != value)
                {
                    this.userId = value;
                    this.OnPropertyChanged("UserId");
                }
            }
        }

        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }
            set
            {
                if (this.deviceId != value)
                {
                    this.deviceId = value;
                    this.OnPropertyChanged("DeviceId");
                }
            }
        }

        public string DeviceKey
        {
            get
            {
                return this.deviceKey;
            }
            set
            {
                if (this.deviceKey != value)
                {
                    this.deviceKey = value;
                    this.OnPropertyChanged("DeviceKey");
                }
            }
        }

        public string DeviceSecurityCodeKey
        {
            get
            {
                return this.deviceSecurityCodeKey;
            }
            set
            {
                if (this.deviceSecurityCodeKey != value)
                {
                    this.deviceSecurityCodeKey = value;
                    this.OnPropertyChanged("DeviceSecurityCodeKey");
                }
            }
        }

        public string AccessToken
        {
            get
            {
                return this.accessToken;
            }
            set
            {
                if (this.accessToken != value)
                {
                    this.accessToken = value;
                    this.OnPropertyChanged("AccessToken");
                }
            }
        }

        public string PartnerAccessToken
        {
            get
            {
                return this.partnerAccessToken;
            }
            set
            {
                if (this.partnerAccessToken != value)
                {
                    this.partnerAccessToken = value;
                    this.OnPropertyChanged("PartnerAccessToken");
                }
            }
        }

        public int ExpiresIn
        {
            get
            {
                return this.expiresIn;
            }
            set
            {
                if (this.expiresIn != value)
                {
                    this.expiresIn = value;
                    this.OnPropertyChanged("ExpiresIn");
                }
            }
        }

        public string ChannelUri
        {
            get
            {
                return this.channelUri;
            }
            set
            {
                if (this.channelUri != value)
                {
                    this.channelUri = value;
                    this.OnPropertyChanged("ChannelUri");
                }
            }
        }

        public bool IsTestUser
        {
            get
            {
                return this.isTestUser;
            }
            set
            {
                if (this.isTestUser != value)
                {
                    this.isTestUser = value;
                    this.OnPropertyChanged("IsTestUser");
                }
            }
        }

        public Device CurrentDevice
        {
            get
            {
                // Created lazily, so this never returns null. Merge relies on that when it reads
                // CurrentDevice on both sessions, which also gives the update a Device of its own
                // without any notification.
                if (this.currentDevice == null)
                {
                    this.currentDevice = new Device();
                }
                return this.currentDevice;
            }
            set
            {
                if (this.currentDevice != value)
                {
                    this.currentDevice = value;
                    this.OnPropertyChanged("CurrentDevice");
                }
            }
        }

        public bool Detailed
        {
            get
            {
                return this.detailed;
            }
            set
            {
                if (this.detailed != value)
                {
                    this.detailed = value;
                    this.OnPropertyChanged("Detailed");
                }
            }
        }

        public Session Clone()
        {
            // A fresh session starts with Detailed false and null keys. The copy therefore gets
            // tokens only if this session is detailed, and it gets its own Device merged from this
            // one rather than a shared reference.
            Session clone = new Session();
            clone.Merge(this);
            return clone;
        }

        public bool Merge(Session update)
        {
            // A null update throws rather than being treated as no change.
            if (update == null)
            {
                throw new ArgumentNullException("update");
            }

            bool changed = false;
            // The device merge runs outside the tracker, so its result is combined with the
            // tracked count separately.
            if (this.CurrentDevice.Merge(update.CurrentDevice))
            {
                changed = true;
            }
            using (ModelPropertyChangedTracker tracker = this.GetTracker())
            {
                // Keys are only overwritten by non-null values, so an update without them keeps
                // the current ones.
                if (update.DeviceKey != null)
                {
                    this.DeviceKey = update.DeviceKey;
                }
                if (update.DeviceSecurityCodeKey != null)
                {
                    this.DeviceSecurityCodeKey = update.DeviceSecurityCodeKey;
                }
                // Tokens and expiry move only with a detailed update. For example, merging a
                // non-detailed update with a null AccessToken into a detailed session keeps the
                // old token.
                if (update.Detailed)
                {
                    this.AccessToken = update.AccessToken;
                    this.PartnerAccessToken = update.PartnerAccessToken;
                    this.ExpiresIn = update.ExpiresIn;
                }
                // Detailed is sticky: it is ORed with the update, so once true it stays true.
                this.Detailed = this.Detailed || update.Detailed;
                // These four properties are overwritten unconditionally, even with null or false.
                this.DeviceId = update.DeviceId;
                this.ChannelUri = update.ChannelUri;
                this.UserId = update.UserId;
                this.IsTestUser = update.IsTestUser;
                // True when the device merge or any tracked property reported a change.
                changed = changed || tracker.ChangeCount > 0;
            }
            return changed;
        }
    }
}
