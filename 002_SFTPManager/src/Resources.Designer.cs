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

        public string AccessDenied {
            get {
                return this.resources.GetString("AccessDenied");
            }
        }

        public string ConnectLinkInvalidFormat {
            get {
                return this.resources.GetString("ConnectLinkInvalidFormat");
            }
        }

        public string ConnectLinkNotSupported {
            get {
                return this.resources.GetString("ConnectLinkNotSupported");
            }
        }

        public string ConnectionCancelled {
            get {
                return this.resources.GetString("ConnectionCancelled");
            }
        }

        public string ConnectionLost {
            get {
                return this.resources.GetString("ConnectionLost");
            }
        }

        public string FileAlreadyExists {
            get {
                return this.resources.GetString("FileAlreadyExists");
            }
        }

        public string FileMoved {
            get {
                return this.resources.GetString("FileMoved");
            }
        }

        public string NameInvalidFormat {
            get {
                return this.resources.GetString("NameInvalidFormat");
            }
        }

        public string NavigatePathNotFound {
            get {
                return this.resources.GetString("NavigatePathNotFound");
            }
        }

        public string OSFunctionNotEmplemented {
            get {
                return this.resources.GetString("OSFunctionNotEmplemented");
            }
        }

        public string PathAlreadyExists {
            get {
                return this.resources.GetString("PathAlreadyExists");
            }
        }

        public string PathNotFound {
            get {
                return this.resources.GetString("PathNotFound");
            }
        }

        public string PathTooLong {
            get {
                return this.resources.GetString("PathTooLong");
            }
        }

        public Settings Settings { get; } = new Settings();

        private System.Resources.ResourceManager resources = new global::System.Resources.ResourceManager("SFTP_Manager.Droid.Resources.Resources", typeof(MainPage).Assembly);
    }
}
