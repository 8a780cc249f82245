// The app's start on this machine: sets up the stand-in host, creates the app's own App and hands
// it to the console screen.
using System;

Host.Screen.Run(() => new SFTP_Manager.App(), Console.In, Console.Out);
