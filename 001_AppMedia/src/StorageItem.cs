namespace App.Media {
    using System;
    using System.Collections.Generic;
    
    public sealed class StorageItem {
        
        private ISnapshotInfo owner;

        private string relativePath;

        private string localPath;

        private string name;

        private long length;

        private DateTime modified;

        private List<GroupNode> children = new List<GroupNode>();

        private List<string> aliases = new List<string>();

        /// <summary>
        /// Name is set before RelativePath; each setter recomputes LocalPath, which stays null
        /// until both are non-null, so only the second assignment yields a path.
        /// </summary>
        internal StorageItem(string name, ISnapshotInfo owner) {
            this.owner = owner;
            this.Name = name;
            if ((owner != null)) {
                this.length = owner.GetOffset();
                this.modified = owner.GetTimestamp();
                this.RelativePath = owner.GetName();
                InstanceHolder138.Invoke(this.aliases, owner.GetTags());
                return;
            }
            // Without an owner RelativePath stays null, so LocalPath is null as well.
            this.length = 0L;
            this.modified = DefaultHolder69.Call();
            this.RelativePath = null;
        }

        private static char[] invalidChars = SingletonHolder131.Call();

        internal ISnapshotInfo Owner {
            get {
                return this.owner;
            }
            set {
                this.owner = value;
            }
        }

        /// <summary>
        /// Null when there is no owner. Length, by contrast, keeps the value taken when the item
        /// was built.
        /// </summary>
        public Nullable<long> OwnerLength {
            get {
                if ((this.owner != null)) {
                    return this.owner.GetSize();
                }
                return default(Nullable<long>);
            }
        }

        public string RelativePath {
            get {
                return this.relativePath;
            }
            private set {
                this.relativePath = value;
                this.UpdateLocalPath();
            }
        }

        public string LocalPath {
            get {
                return this.localPath;
            }
        }

        public IList<GroupNode> Children {
            get {
                return SingletonHolder136.Invoke(this.children);
            }
        }

        internal void AddChild(GroupNode group) {
            // The membership test keeps a group from being listed twice. The group is added here
            // before group.AddChild runs, so a call back into this method for the same group adds
            // nothing.
            if (((group != null) 
                        && (MembershipCheck.Invoke(this.children, group) == false))) {
                Singleton32.Invoke(this.children, group);
                group.AddChild(this);
            }
        }

        internal void RemoveChild(GroupNode group) {
            if (((group != null) 
                        && (MembershipCheck.Invoke(this.children, group) == true))) {
                bool removedFromGroup = group.RemoveChild(this);
                bool removedFromItem = ListRemover.Invoke(this.children, group);
            }
        }

        internal void ClearChildren() {
            SingletonHolder053.Invoke(this.children);
        }

        public IList<string> Aliases {
            get {
                return SingletonHolder145.Invoke(this.aliases);
            }
        }

        public string Name {
            get {
                return this.name;
            }
            internal set {
                this.name = value;
                this.UpdateLocalPath();
            }
        }

        public long Length {
            get {
                return this.length;
            }
            set {
                if ((this.length != value)) {
                    this.length = value;
                }
            }
        }

        public DateTime Modified {
            get {
                return this.modified;
            }
        }

        private void UpdateLocalPath() {
            if (((this.relativePath != null) 
                        && (this.name != null))) {
                string path = this.relativePath;
                // Every entry of invalidChars is swapped for '_' in the relative path only. Name
                // is passed through PathPartFormatter separately.
                for (int index = 0; (index < invalidChars.Length); index = (index + 1)) {
                    path = StringReplacer.Invoke(path, invalidChars[index], '_');
                }
                this.localPath = Shared42.Call(path, PathPartFormatter.Call(this.name));
            }
            else {
                this.localPath = null;
            }
        }
    }
}
