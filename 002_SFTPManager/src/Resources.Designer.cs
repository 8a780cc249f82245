namespace SFTP_Manager {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {

        public string CancelOperation {
            get {
                return this.resources.GetString("CancelOperation");
            }
        }


        public string NetworkError {
            get {
                return this.resources.GetString("NetworkError");
            }
        }

        public string CredentialInvalidFormat {
            get {
                return this.resources.GetString("CredentialInvalidFormat");
            }
        }

        public string ProtocolInvalid {
            get {
                return this.resources.GetString("ProtocolInvalid");
            }
        }

        public string AddressInvalid {
            get {
                return this.resources.GetString("AddressInvalid");
            }
        }

        public string CredentialFileAccessDenied {
            get {
                return this.resources.GetString("CredentialFileAccessDenied");
            }
        }

        public string FileAccessDenied {
            get {
                return this.resources.GetString("FileAccessDenied");
            }
        }

        public string FileIncorrectFormat {
            get {
                return this.resources.GetString("FileIncorrectFormat");
            }
        }

        public string FolderAccessDenied {
            get {
                return this.resources.GetString("FolderAccessDenied");
            }
        }

        public string TempFolderAccessDenied {
            get {
                return this.resources.GetString("TempFolderAccessDenied");
            }
        }

        public string ConnectTimeout {
            get {
                return this.resources.GetString("ConnectTimeout");
            }
        }

        public string ConnectRefused {
            get {
                return this.resources.GetString("ConnectRefused");
            }
        }

        public string ConnectHostNotFound {
            get {
                return this.resources.GetString("ConnectHostNotFound");
            }
        }

        public string InvalidOperation {
            get {
                return this.resources.GetString("InvalidOperation");
            }
        }

        public string UnknownError {
            get {
                return this.resources.GetString("UnknownError");
            }
        }

        private System.Resources.ResourceManager resources = new global::System.Resources.ResourceManager("SFTP_Manager.Droid.Resources.Resources", typeof(MainPage).Assembly);
    }
}
