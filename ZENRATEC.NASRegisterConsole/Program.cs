/*
 * Manages a stored set of NAS servers from the command line: it loads two lists through NasUtil
 * (nasList, read with GetNasFromNasInfoListAll, and authNASList, read with GetNasFromNasInfoList),
 * then dispatches on the first argument to add, list, remove, modify, search, print help, or start
 * or stop a service. Both lists live on one NasUtil instance, so every branch works on the loaded
 * copies and persists changes through the matching SaveNasToNasInfoListAll / SaveNasToNasInfoList
 * calls. Add logs in to the device and reads its system data before saving, while modify only
 * rewrites stored fields. The administrator check runs before any command, including help.
 */
using System;
using System.Collections.Generic;
using ZENRATEC.NASInfo;
namespace ZENRATEC.NASRegisterConsole
{
    class Program
    {

        /// <summary>
        /// Every return statement yields 0, so the exit code does not tell a caller whether a
        /// command succeeded; outcomes show up only as console text.
        /// </summary>
        static int Main(string[] args)
        {




            // isAdministrator is reused below as a plain success flag for the list loads and the
            // remove calls, so after the admin check its value no longer means administrator
            // rights.
            bool isAdministrator = true;
            // checkRet holds an index into a NAS list as returned by CheckNASConfigList; a
            // negative value means the IP was not found, which is why -1 is the starting value.
            int checkRet = -1;

            // This one instance carries the loaded lists and the ERROR_auth / ERROR_ex strings
            // between steps, so the branches must use it rather than a new NasUtil.
            NasUtil nasUtil = new NasUtil();

            // With no arguments the program prints a hint and exits before the admin check, so
            // running it bare needs no elevated rights.
            if (args.Length == 0)
            {
                System.Console.WriteLine("Please using \"h\" to get information");
                return 0;
            }

            // Any command, even "h", stops here for a non-administrator account, because the
            // dispatch below runs only after this check.
            isAdministrator = nasUtil.IsUserAdministrator();
            if (!isAdministrator)
            {
                System.Console.WriteLine("Plaese using Administrator account");
                return 0;
            }


            // The showNasInfo delegate is pointed at EmptyFunction before any of the NasUtil list
            // or network calls below run.
            nasUtil.showNasInfo = new NasUtil.functionPointer(nasUtil.EmptyFunction);

            nasUtil.nasList = new List<NasUtil.Nas>();
            // Commands are matched with ==, which is case-sensitive, so "A" or "H" fall through to
            // the final else and print the format error.
            String cmdparameter = args[0];

            // If the load reports failure or finds nothing, the list is emptied so the later
            // branches start from an empty, consistent list rather than a partly filled one.
            isAdministrator = nasUtil.GetNasFromNasInfoListAll(nasUtil.nasList);
            if (isAdministrator == false || nasUtil.nasList.Count == 0)
            {
                nasUtil.nasList.Clear();
            }

            nasUtil.authNASList = new List<NasUtil.Nas>();
            // The return value of this load is not stored; the test below uses the flag left by
            // the full-list load, so this list is cleared whenever that earlier load failed, or
            // when this list is empty.
            nasUtil.GetNasFromNasInfoList(nasUtil.authNASList);
            if (isAdministrator == false || nasUtil.authNASList.Count == 0)
            {
                nasUtil.authNASList.Clear();
            }

           

            /* Add*/
            if (cmdparameter == "a")
            {
                // Options may come in any order after "a"; each option consumes the next argument
                // as its value, and an unknown token aborts the whole command.
                checkRet = -1;
                NasUtil.Nas targetNAS = new NasUtil.Nas();
                if (args.Length <= 1)
                {
                    System.Console.WriteLine("Please use \"h\" to get help");
                    return 0;
                }

                /* 1. Get input parameter */
                for (int i = 1; i < args.Length; i++)
                {
                    /* NAS Server IP */
                    if (args[i] == "-ip")
                    {
                        // A flag given as the last argument has no value to read, so the command
                        // stops instead of indexing past the end of args.
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        // A value starting with '-' is treated as a missing value (the next flag),
                        // so no option value passed to this command can begin with a dash.
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        // Advancing i here skips the value so the loop's own increment lands on
                        // the next flag.
                        i++;


                        // The IP is validated and checked against nasList as soon as it is parsed,
                        // so a duplicate IP stops the add before any network call is made.
                        if (nasUtil.IsValidIP(args[i]) == false)
                        {
                            System.Console.WriteLine(Global.errorIPFormat);
                            return 0;
                        }
                        targetNAS.MasterIP = args[i];
                        checkRet = nasUtil.CheckNASConfigList(nasUtil.nasList, targetNAS.MasterIP);
                        // A non-negative index means the IP is already registered; adding it again
                        // would give two entries for one address.
                        if (checkRet >= 0)
                        {
                            System.Console.WriteLine("NAS IP exist, can't Add");
                            return 0;
                        }

                    }
                    /* NAS Username */
                    else if (args[i] == "-u")
                    {
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        i++;
                        targetNAS.Username = args[i];

                    }
                    /* NAS Password */
                    else if (args[i] == "-pwd")
                    {
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        i++;

                        targetNAS.Password = args[i];
                        
                    }
                    /* NAS port*/
                    else if (args[i] == "-p")
                    {
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        i++;

                        try
                        {
                            // Convert.ToInt32 throws on text such as "80a" or on values beyond the
                            // int range, and the catch turns either case into the format message.
                            targetNAS.Port = System.Convert.ToInt32(args[i]);
                        }
                        catch
                        {
                            System.Console.WriteLine("formatted not corrected");
                            return 0;
                        }
                    }
                    /* NAS https*/
                    else if (args[i] == "-https")
                    {
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("formate not corrected");
                            return 0;
                        }

                        i++;

                        try
                        {
                            // Convert.ToBoolean accepts "true" or "false" in any letter case, so
                            // "-https TRUE" gives true, while "-https 1" throws and is reported as
                            // a format error.
                            targetNAS.HttpsEnabled = System.Convert.ToBoolean(args[i]);
                        }
                        catch
                        {
                            System.Console.WriteLine("formatted not corrected");
                            return 0;
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("formatted not corrected");
                        return 0;
                    }
                }

                /* 2: NAS Login */

                int https = 0;
                // The NasUtil calls take the HTTPS choice as an int, so the boolean is mapped to 1
                // or 0 once and passed to each of the steps that follow.
                if (targetNAS.HttpsEnabled)
                {
                    https = 1;
                }
                else
                {
                    https = 0;
                }

                targetNAS.Sid = nasUtil.NasAuthentication(targetNAS, Global.CGI_TIMEOUT, https);
                // An empty session id means the login did not succeed; this method then exits
                // without printing anything and without touching the saved lists.
                if (targetNAS.Sid == "")
                {
                    return 0;
                }

                /* 3: Check service port */
                if (nasUtil.CheckServicePort(targetNAS, Global.CGI_TIMEOUT, https) == false)
                {
                    // Error text is chosen by priority: an authentication message first, then an
                    // exception message, and only if both are empty the generic service-port
                    // message from Global.
                    if (nasUtil.ERROR_auth != "")
                    {
                        System.Console.WriteLine(nasUtil.ERROR_auth);
                    }
                    else if (nasUtil.ERROR_ex != "")
                    {
                        System.Console.WriteLine(nasUtil.ERROR_ex);
                    }
                    else
                    {
                        System.Console.WriteLine(Global.registerServicePort);
                    }
                    return 0;
                }

                /* 4: Get NAS info */
                String sysinfo = nasUtil.GetNasSysInfo(ref targetNAS, Global.CGI_TIMEOUT, https);
                // Only the exact result "OK" continues; any other string from GetNasSysInfo ends
                // the add without output from this method and with nothing saved.
                if (sysinfo == "OK")
                {

                    /* 5:Remove old same NAS data*/
                    /* Check is same NAS */

                    bool same = false;
                    // A stored NAS counts as the same device when any of its controllers shares a
                    // serial number with any controller of the new entry, regardless of IP; e.g. a
                    // saved entry at one IP with a controller serial also reported by the device
                    // now added at another IP sets same to true.
                    foreach (NasUtil.Nas savedNas in nasUtil.nasList)
                    {
                        foreach (NasUtil.NasController savedCtrl in savedNas.ControllerList)
                        {
                            foreach (NasUtil.NasController newCtrl in targetNAS.ControllerList)
                            {
                                if (savedCtrl.SerialNumber == newCtrl.SerialNumber)
                                {
                                    // The loops keep running after a match; same only records
                                    // whether at least one serial matched anywhere.
                                    same = true;
                                }
                            }
                        }

                    }



                    if (same)
                    {
                        // Removing the matched device from both lists before adding means a device
                        // registered again under a new IP replaces its old entry instead of
                        // appearing twice.
                        nasUtil.RemoveNasByRegisteredNas(nasUtil.nasList, targetNAS);
                        nasUtil.RemoveNasByRegisteredNas(nasUtil.authNASList, targetNAS);
                    }

                    /* 6:Add new NAS data*/
                    nasUtil.GetIPType(ref targetNAS, Global.CGI_TIMEOUT, https);
                    // Nas must be a reference type (the modify branch assigns properties through a
                    // list indexer, which a struct would not allow), so both lists here hold the
                    // same object.
                    nasUtil.nasList.Add(targetNAS);
                    nasUtil.authNASList.Add(targetNAS);
                    /* 7:Save data to file */
                    nasUtil.SaveNasToNasInfoListAll(nasUtil.nasList);
                    nasUtil.SaveNasToNasInfoList(nasUtil.authNASList);
                    System.Console.WriteLine("Add OK!");
                    
                }


            }
            /* List*/
            else if (cmdparameter == "i")
            {
                /* Show all nas info*/
                if (args.Length <= 1)
                {
                    // With no option, every entry of nasList is printed as IP, host name and model
                    // on one line; an empty list prints nothing.
                    for (int i = 0; i < nasUtil.nasList.Count; i++)
                    {
                        System.Console.WriteLine("{0}  {1}  {2}", nasUtil.nasList[i].MasterIP, nasUtil.nasList[i].HostName, nasUtil.nasList[i].ModelName);
                    }
                }
                /* Show NAS info by IP*/
                else if (args[1] == "-ip")
                {
                    // The IP must follow "-ip" as the third argument; without it the command stops
                    // before the lookup.
                    if (2 >= args.Length)
                    {
                        System.Console.WriteLine("Please set the IP value");
                        return 0;
                    }

                    String nasIP = args[2];

                    // The returned index is used directly to read nasList below, so the negative
                    // check must come first.
                    checkRet = nasUtil.CheckNASConfigList(nasUtil.nasList, nasIP);


                    if (checkRet < 0)
                    {
                        System.Console.WriteLine("NAS IP not register, can't get information");
                        return 0;
                    }

                    System.Console.WriteLine("IP = {0}", nasUtil.nasList[checkRet].MasterIP);
                    System.Console.WriteLine("Model Name = {0}", nasUtil.nasList[checkRet].ModelName);
                    System.Console.WriteLine("NAS Name = {0}", nasUtil.nasList[checkRet].HostName);
                    // The stored password is not among the printed fields; only the user name is
                    // shown.
                    System.Console.WriteLine("User Name = {0}", nasUtil.nasList[checkRet].Username);
                    System.Console.WriteLine("Port = {0}", nasUtil.nasList[checkRet].Port);
                    System.Console.WriteLine("HTTPSEnable = {0}", nasUtil.nasList[checkRet].HttpsEnabled);

                }
                else
                {
                    // Any second argument other than "-ip" ends here, so "i" accepts only a bare
                    // call or an IP lookup.
                    System.Console.WriteLine(" Please use \"-ip\" to select the NAS server");
                }

            }
            /* Remove */
            else if (cmdparameter == "r")
            {
                if (args.Length <= 1)
                {
                    System.Console.WriteLine("Please use \"h\" to get help");
                    return 0;
                }

                /* Remove NAS info by IP*/
                else if (args[1] == "-ip")
                {
                    if (2 >= args.Length)
                    {
                        System.Console.WriteLine("Please set the IP value");
                        return 0;
                    }

                    String nasIP = args[2];

                    // nasList is passed by ref so the remove call can change the list the later
                    // save reads; when it returns false, nothing is saved and no message is
                    // printed by this method.
                    isAdministrator = nasUtil.CmdRemoveNasByIP(ref nasUtil.nasList, nasIP);
                    if (isAdministrator == true)
                    {
                        // The full list is saved first; the second list is then cleaned up
                        // separately and saved only if CheckRemoveIP reports that it changed
                        // something.
                        nasUtil.SaveNasToNasInfoListAll(nasUtil.nasList);
                        isAdministrator = nasUtil.CheckRemoveIP(ref nasUtil.authNASList, nasIP);
                        if (isAdministrator)
                        {
                            nasUtil.SaveNasToNasInfoList(nasUtil.authNASList);
                        }
                        // "Remove OK!" depends only on the removal from nasList, whether or not
                        // the IP was also present in authNASList.
                        System.Console.WriteLine("Remove OK!");
                    }
                }
                else
                {
                    System.Console.WriteLine(" Please use \"-ip\" to select the NAS server");
                }

            }
            /* Modify*/
            else if (cmdparameter == "m")
            {
                // Each check flag records whether its option was given, so only options present on
                // the command line overwrite stored values and the rest keep their saved settings.
                checkRet = -1;
                bool checkIPSelect = false;
                bool checkUser = false;
                bool checkPassword = false;
                bool checkPort = false;
                bool checkHttps = false;
                NasUtil.Nas nasSource = new NasUtil.Nas();
                if (args.Length <= 1)
                {
                    System.Console.WriteLine("Please use \"h\" to get help");
                    return 0;
                }

                /* 1. Get input parameter */
                for (int i = 1; i < args.Length; i++)
                {
                    /* NAS Server IP */
                    if (args[i] == "-ip")
                    {
                        // As in add, a flag needs a following value that does not start with '-'.
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        i++;

                        nasSource.MasterIP = args[i];
                        // The IP selects the entry to change and must already be registered; the
                        // index found here is the one edited below, so if "-ip" is repeated the
                        // last one wins.
                        checkRet = nasUtil.CheckNASConfigList(nasUtil.nasList, nasSource.MasterIP);
                        if (checkRet < 0)
                        {
                            System.Console.WriteLine("NAS IP not register, can't Modify");
                            return 0;
                        }
                        checkIPSelect = true;
                    }
                    /* NAS Username */
                    else if (args[i] == "-u")
                    {
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        i++;
                        nasSource.Username = args[i];
                        checkUser = true;
                    }
                    /* NAS Password */
                    else if (args[i] == "-pwd")
                    {
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        i++;

                        nasSource.Password = args[i];
                        checkPassword = true;
                    }
                    /* NAS port*/
                    else if (args[i] == "-p")
                    {
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        i++;

                        try
                        {
                            // checkPort is set only after the conversion succeeds, so a bad port
                            // never reaches the stored entry.
                            nasSource.Port = System.Convert.ToInt32(args[i]);
                            checkPort = true;
                        }
                        catch
                        {
                            System.Console.WriteLine("Formatted not corrected");
                            return 0;
                        }
                    }
                    /* NAS https*/
                    else if (args[i] == "-https")
                    {
                        if ((i + 1) >= args.Length)
                        {
                            System.Console.WriteLine("Please set value");
                            return 0;
                        }
                        if (args[i + 1][0] == '-')
                        {
                            System.Console.WriteLine("Formate not corrected");
                            return 0;
                        }

                        i++;

                        try
                        {
                            // The value is parsed with Convert.ToBoolean, so only "true" or
                            // "false", in any case, are accepted.
                            nasSource.HttpsEnabled = System.Convert.ToBoolean(args[i]);
                            checkHttps = true;
                        }
                        catch
                        {
                            System.Console.WriteLine("Formatted not corrected");
                            return 0;
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("Formatted not corrected");
                        return 0;
                    }
                }

                // Without "-ip" the checkRet index is still -1, and indexing nasList with it would
                // fail, so the command stops here.
                if (checkIPSelect == false)
                {
                    System.Console.WriteLine("Please select NAS by using -ip");
                    return 0;
                }


                /* 4: Set NAS info */
                nasUtil.nasList[checkRet].MasterIP = nasSource.MasterIP;

                if (checkHttps == true)
                {
                    nasUtil.nasList[checkRet].HttpsEnabled = nasSource.HttpsEnabled;
                }

                if (checkPort == true)
                {
                    nasUtil.nasList[checkRet].Port = nasSource.Port;
                }

                if (checkPassword == true)
                {
                    nasUtil.nasList[checkRet].Password = nasSource.Password;
                }
                if (checkUser == true)
                {
                    nasUtil.nasList[checkRet].Username = nasSource.Username;
                }

                /* 5:Save data to file */
                nasUtil.SaveNasToNasInfoListAll(nasUtil.nasList);
                // The edited entry is looked up in the second list by the same IP; when found,
                // that slot is replaced with the edited object from nasList, so both lists then
                // refer to one entry and the second list is saved.
                int authRet = nasUtil.CheckNASConfigList(nasUtil.authNASList, nasSource.MasterIP);
                if (authRet >= 0)
                {
                    nasUtil.authNASList[authRet] = nasUtil.nasList[checkRet];
                    nasUtil.SaveNasToNasInfoList(nasUtil.authNASList);
                }

                /* 6: Finish */
                System.Console.WriteLine("Modify OK!");

            }
            /* Search */
            else if (cmdparameter == "s")
            {
                // A 16-byte buffer is filled by SetPackage and passed to Broadcast, which fills
                // StorageConfigList with the servers that answered.
                byte[] SendData = new byte[16];
     

                nasUtil.SetPackage(ref SendData);
                List<NasUtil.SearchConfig> StorageConfigList = new List<NasUtil.SearchConfig>();
                nasUtil.Broadcast(SendData, ref StorageConfigList);

                int i = 0;
                // The number of servers found is printed on its own line before the table header.
                System.Console.WriteLine("{0}",StorageConfigList.Count);
                System.Console.WriteLine("IP                NAS Name      Model               Firmware");
                
                for (i = 0; i < StorageConfigList.Count; i++)
                {
                    if (nasUtil.CheckFirmware(StorageConfigList[i].modelName, StorageConfigList[i].sfirmware))
                    {
                        // Each row is padded with left-aligned columns of 16, 12 and 18
                        // characters; a longer value is not cut off, so it pushes the following
                        // columns to the right.
                        System.Console.WriteLine("{0,-16}  {1,-12}  {2,-18}  {3}", StorageConfigList[i].IP, StorageConfigList[i].name, StorageConfigList[i].modelName, StorageConfigList[i].sfirmware);
                    }
                    else
                    {
                        // CheckFirmware judges the model and firmware pair; a server that fails it
                        // is still listed, with "(not support)" appended after the firmware.
                        System.Console.WriteLine("{0,-16}  {1,-12}  {2,-18}  {3} (not support)", StorageConfigList[i].IP, StorageConfigList[i].name, StorageConfigList[i].modelName, StorageConfigList[i].sfirmware); 
                    }

                }

            }
            else if (cmdparameter == "h")
            {
                System.Console.WriteLine("h: List help usage");
                System.Console.WriteLine("[ex] qsmiscli.exe h");
                System.Console.WriteLine("");


                System.Console.WriteLine("s : Search NAS server in the LAN");
                System.Console.WriteLine("[ex] qsmiscli.exe s");
                System.Console.WriteLine("");

                System.Console.WriteLine("i : List NAS server which is registered");
                System.Console.WriteLine("    -ip: Set IP  [\"\"]");
                System.Console.WriteLine("[ex] qsmiscli.exe i");
                System.Console.WriteLine("[ex] qsmiscli.exe i -ip 192.168.72.42");
                System.Console.WriteLine("");

                System.Console.WriteLine("a : Add NAS server to NASInfoList.xml");
                System.Console.WriteLine("    -ip: Set IP  [\"\"]");
                System.Console.WriteLine("    -u: Set username  [\"\"]");
                System.Console.WriteLine("    -pwd: Set password  [\"\"]");
                System.Console.WriteLine("    -p: Set port  [8080]");
                System.Console.WriteLine("    -https: Set using https[true] or not [false]");
                System.Console.WriteLine("[ex] qsmiscli.exe a -ip 192.168.72.42 -u admin -pwd admin -p 8080 -https true");
                System.Console.WriteLine("");

                System.Console.WriteLine("r : Remove NAS server which is registered from NASInfoList.xml");
                System.Console.WriteLine("    -ip: Set IP  [\"\"]");
                System.Console.WriteLine("[ex] qsmiscli.exe r -ip 192.168.72.42");
                System.Console.WriteLine("");

                System.Console.WriteLine("m : Modify NAS server which is registered from NASInfoList.xml");
                System.Console.WriteLine("    -ip: Set IP  [\"\"]");
                System.Console.WriteLine("    -u: Set username  [\"\"]");
                System.Console.WriteLine("    -pwd: Set password  [\"\"]");
                System.Console.WriteLine("    -p: Set port  [8080]");
                System.Console.WriteLine("    -https: Set using https[true] or not [false]");
                System.Console.WriteLine("[ex] qsmiscli.exe m -ip 192.168.72.42 -u admin -pwd admin -p 8080 -https true");


                System.Console.WriteLine("start: Start service");
                System.Console.WriteLine("stop: Stop service");
            }
            else if (cmdparameter == "start")
            {
                // The start and stop commands take no options; any extra arguments after them are
                // ignored.
                nasUtil.StartService();
            }
            else if (cmdparameter == "stop")
            {
                nasUtil.StopService();
            }
            else
            {
                // Unknown commands, including wrong letter case, end here with usage hints and the
                // same exit code 0.
                System.Console.WriteLine("Input Formatted incorrectly");
                System.Console.WriteLine("Using h to get help");
                System.Console.WriteLine("[ex] ZENRATEC_NAS_register_Console.exe h");
                
            }


            return 0;
        }
    }
}
