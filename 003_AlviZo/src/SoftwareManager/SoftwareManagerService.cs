/*
 * Keeps a license server's live state in four JSON objects (key data, clients, connections and
 * reservations) and rebuilds who holds which license each time a rescan runs. A client's first
 * connection registers the client under a handle built from its IP, computer name, user name and
 * session ID. Each connection then gets its own numbered handle, and virtual clients can hang off
 * a connection. Rescan gathers the product use of each real client from its connections, drops
 * orphaned entries, hands out free reservations afresh and refreshes the per-product usage lists
 * in the key data. The public methods of LicenseHandlerAPI each take a shared lock, call Setup,
 * pass the call on to Internal and hand the returned flag to Teardown.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Linq;
using System.Net.Sockets;
using System.Collections.Generic;

//NewtonSoft.JSON
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

//Wrapper
using CryptoWrappers;
using System.DirectoryServices.AccountManagement;
using System.Security.Permissions;
using System.DirectoryServices;
using System.Runtime.Remoting;

namespace SoftwareManager
{
    public partial class SoftwareManagerService : BaseClass
    {
        public partial class LicenseHandlerAPI
        {
            private partial class LicenseHandler : BaseClass
            {
                /// <summary>
                /// Replaced wholesale by Init. Its "LicenseInfo" object maps product keys to
                /// entries whose "Used By" is rebuilt by RepopulateKeyUsage and whose "Custom"
                /// string is read by ProductExistsAndIsLicenseServer.
                /// </summary>
                JObject KeyJson                 = new JObject();
                /// <summary>
                /// Keyed by client handle. Real clients have no "Parent Connection"; virtual
                /// clients do. Each "Products" maps a product key to a LicenseUseCase value stored
                /// as an int.
                /// </summary>
                JObject ClientJson              = new JObject();
                /// <summary>
                /// Keyed by reservation name. Each entry has "Product" and, once assigned, "Used
                /// By" holding a ClientJson key. It is filled by LoadReservations during Init.
                /// </summary>
                JObject ReservationJson         = new JObject();
                /// <summary>
                /// Keyed by connection handle (client handle, a dash and an index). Each entry
                /// holds "Parent Client" and a "Products" map that the client side updates per
                /// connection.
                /// </summary>
                JObject ConnectionJson          = new JObject();
                /// <summary>
                /// Set by Init and only reported back through GetServerInfo.
                /// </summary>
                string  ComputerSHA;
                /// <summary>
                /// While true, AddConnection and AddVirtualClient refuse new entries; Init resets
                /// it to false.
                /// </summary>
                bool    locked                  = false;
                /*
                 Client hash is, IP + ComputerName + Username + Session ID
                 Connection handle is the client hash with index
                 
                 Client
                 {
                    "ComputerName"  :Computer name of the client
                    "UserName"      :Username on the client
                    "IP"            :IP of the client
                    "Handle"        :The handle string that the client uses to identify itself
                    "SessionID"     :The session ID of the client
                    "Products"      :List of products
                        {
                            "Simulink"  :License is in use without being reserved
                            "Matlab"    :License is in use without being reserved
                        }
                 }
                 Connections
                 {
                    "Parent Client" :Name of the parent client
                    "Products"      :List of products:
                        {
                            "Simulink"  :License is not in use
                        }
                 }
                 Reservations
                 {
                    "0"         :Reservation Name
                    {
                        "Product"   :Product being reserved
                        "Used By"           :Client that is using a reservation
                    }
                 }
                 */

                public LicenseHandler(EventLog OutputLog) : base(OutputLog)
                {
                }
                /// <summary>
                /// Leaves OutputEventLog unset; Init assigns it later, so Init must run before
                /// anything logs.
                /// </summary>
                public LicenseHandler()
                {
                }

                // Used for getting a listing of what the server has
                public bool GetServerInfo(out string ServerInfoString)
                {
                    // Nests all four state objects with the options, host name, ComputerSHA and
                    // lock flag into one object, then serializes it. It returns false on every
                    // call and only reads state.
                    JObject ServerInfo     = new JObject();
                    ServerInfo["KeyJson"]  = KeyJson;
                    ServerInfo["ClientJson"] = ClientJson;
                    ServerInfo["ReservationJson"] = ReservationJson;
                    ServerInfo["ConnectionJson"] = ConnectionJson;

                    string Options;
                    JObject JsonOptions;
                    // The options come back as a JSON string and are parsed again so they nest as
                    // an object rather than as an escaped string.
                    SoftwareManagerService.OptionHandlerAPI.Instance.GetOptions(out Options);
                    JsonOptions = (JObject)JsonConvert.DeserializeObject(Options);
                    ServerInfo["ServerOptions"] = JsonOptions;

                    ServerInfo["Server Hostname"] = Environment.MachineName;

                    ServerInfo["ComputerSHA"] = ComputerSHA;

                    ServerInfo["Locked"] = locked;
                    
                    ServerInfoString = JsonConvert.SerializeObject(ServerInfo);

                    return false;
                }
                /// <summary>
                /// StructString must parse to a JSON object, or the cast fails. Init replaces
                /// KeyJson, stamps the launch time, stores the hash, unlocks and loads
                /// reservations. Rescan depends on this, because RepopulateKeyUsage reads
                /// KeyJson["LicenseInfo"].
                /// </summary>
                public bool Init(String StructString, string ComputerSHA, EventLog OutputLog)
                {
                    this.OutputEventLog = OutputLog;

                    KeyJson                 = (JObject)(JsonConvert.DeserializeObject(StructString));
                    
                    // UTC ticks, in 100-nanosecond units, so the stamp does not depend on the
                    // server's time zone.
                    KeyJson["ServerLaunchedTime"] = DateTime.UtcNow.Ticks;

                    this.ComputerSHA = ComputerSHA;
                    this.locked = false;

                    LoadReservations();

                    return true;
                }
                /// <summary>
                /// Builds the client handle from the caller's IP and its JSON fields, registers the
                /// client if it is new, then allocates the first free connection handle under it.
                /// Products are not touched here; they appear on the parent client only after the
                /// next Rescan.
                /// </summary>
                public bool AddConnection( out string ConnectionHandle, string ClientStructString, string ClientIP )
                {
                    if( locked )
                    {
                        LogWarning("Connection from {0} refused, server is locked", ClientIP);
                        ConnectionHandle = "";
                        return false;
                    }
                    JObject ClientStruct    = (JObject)(JsonConvert.DeserializeObject(ClientStructString));

                    string ClientHandle = ClientIP + ClientStruct["ComputerName"] + ClientStruct["UserName"] + ClientStruct["SessionID"];
                    ClientStruct["Handle"] = ClientHandle;
                    ClientStruct["IP"] = ClientIP;

                    // An existing client entry is kept as it is, and the new struct is dropped, so
                    // repeat connections from the same client share one client record.
                    if (ClientJson.GetValue(ClientHandle) == null)
                    {
                        ClientJson[ClientHandle] = ClientStruct;
                    }
                    // Takes the lowest unused index. With "h-0" and "h-1" present the loop yields
                    // "h-2". With only "h-1" present it yields "h-0", so freed indexes are reused.
                    int nConnection = 0;
                    do
                    {
                        ConnectionHandle = ClientHandle + "-" + nConnection;
                        nConnection++;
                    } while (ConnectionJson.GetValue(ConnectionHandle) != null);

                    // The connection's Products map starts empty. CleanupClientsAndConnections
                    // later merges every connection whose key starts with the client handle into
                    // that client's Products.
                    ConnectionJson[ConnectionHandle] = new JObject();
                    ConnectionJson[ConnectionHandle]["Parent Client"] = ClientHandle;
                    ConnectionJson[ConnectionHandle]["Products"] = new JObject();

                    return true;
                }
                /// <summary>
                /// A virtual client copies its parent client's identity fields but gets its own
                /// empty Products map and a "Parent Connection" link. Rescan removes it once that
                /// connection disappears. On refusal thisClient is "" and false is returned.
                /// </summary>
                public bool AddVirtualClient( out string thisClient, string ConnectionHandle, string virtClientIP, string OrdainedName )
                {
                    if (locked)
                    {
                        LogWarning("Connection from {0} refused, server is locked", OrdainedName);
                        thisClient = "";
                        return false;
                    }

                    JToken parentConnection = ConnectionJson.GetValue(ConnectionHandle);
                    if (parentConnection == null)
                    {
                        LogWarning("Virtual client {0} refused, connection {1} does not exist", OrdainedName, ConnectionHandle);
                        thisClient = "";
                        return false;
                    }

                    // The connection's parent is resolved first. A connection whose client entry
                    // has already been removed cannot take virtual clients.
                    thisClient = parentConnection.Value<string>("Parent Client") ?? "";
                    if (ClientJson.GetValue(thisClient) == null)
                    {
                        LogWarning("Virtual client {0} refused, parent client of connection {1} does not exist", OrdainedName, ConnectionHandle);
                        thisClient = "";
                        return false;
                    }

                    // Taking over a name is allowed only when the existing entry was created under
                    // the same connection handle, so one connection can re-register its own
                    // virtual client without clashing with another connection.
                    if (OrdainedName != "")
                    {
                        //An existing name may only be taken over by a virtual client of the same connection
                        JToken existingClient = ClientJson.GetValue(OrdainedName);
                        if (existingClient != null && existingClient.Value<string>("Parent Connection") != ConnectionHandle)
                        {
                            LogWarning("Virtual client {0} refused, the name is already in use", OrdainedName);
                            thisClient = "";
                            return false;
                        }
                    }

                    //Create the Virtual Client struct
                    JObject newVirtClient = (JObject)ClientJson[thisClient].DeepClone();
                    // The parent's Products are cleared before the copy is stored, then replaced
                    // by an empty object below. This keeps the parent's license use from being
                    // counted twice. "Parent Connection" makes the cleanup treat this entry as
                    // virtual.
                    newVirtClient["Products"]               = null;
                    newVirtClient["Parent Connection"]      = ConnectionHandle;
                    newVirtClient["Virtual Client IP"]      = virtClientIP;

                    // When no name is given, the names follow the connection handle. Connection
                    // "h-0" yields "h-0-Virt0", then "h-0-Virt1", and so on. That suffix is what
                    // ReleaseProduct tests to decide it is dealing with a virtual client.
                    int virtNumber = 0;
                    thisClient = OrdainedName;
                    if (OrdainedName == "")
                    {
                        //Generate a unique ordained name if one wasn't given
                        do
                        {
                            thisClient = ConnectionHandle + "-Virt" + virtNumber;
                            virtNumber++;
                        }
                        while (ClientJson.GetValue(thisClient) != null);
                    }
                    // Handle is reset so the copy does not keep the parent's handle.
                    newVirtClient["Handle"] = thisClient;

                    //Add the virtual client into the client json
                    ClientJson[thisClient] = newVirtClient;
                    // Set after insertion because "Products" was nulled on the copy; from now on
                    // the virtual client's products are written directly under its own key.
                    ClientJson[thisClient]["Products"] = new JObject();

                    return true;
                }
                /// <summary>
                /// Picks the first client, in insertion order, whose key is a prefix of the given
                /// handle. Since connection handles are a client handle plus "-n", the owning
                /// client matches. Both paths return false; with no match the output is an empty
                /// string.
                /// </summary>
                public bool GetClientStruct( out string SerializedClientStruct, string ConnectionHandle)
                {
                    foreach ( KeyValuePair<string, JToken> client in ClientJson)
                    {
                        if (ConnectionHandle.IndexOf(client.Key) == 0)
                        {
                            SerializedClientStruct = JsonConvert.SerializeObject(client.Value, Formatting.Indented);
                            return false;
                        }
                    }
                    SerializedClientStruct = "";
                    return false;
                }
                /// <summary>
                /// Only the connection entry goes. Its parent's product totals, its virtual clients
                /// and a client left with no connections are dealt with by the next Rescan.
                /// </summary>
                public bool RemoveConnection(string ConnectionHandle)
                {
                    ConnectionJson.Remove(ConnectionHandle);

                    return true;
                }
                /// <summary>
                /// Removes whatever ClientJson key is given, whether or not it is virtual. Products
                /// it held drop out of the usage lists at the next Rescan.
                /// </summary>
                public bool RemoveVirtualClient( string ClientHandle )
                {
                    ClientJson.Remove(ClientHandle);
                    return true;
                }
                /// <summary>
                /// The order matters. Cleanup first rebuilds each real client's product map from
                /// its live connections. All "Used By" marks are then cleared so every reservation
                /// is free. Redistribution reassigns them against the fresh maps, and only then are
                /// the usage lists rebuilt from the final state.
                /// </summary>
                public void Rescan()
                {
                    CleanupClientsAndConnections();

                    //Remove the used by
                    foreach ( KeyValuePair<string, JToken> reservation in ReservationJson)
                    {
                        // After this every reservation counts as unassigned, so
                        // RedistributeReservations indexes all of them.
                        reservation.Value.Value<JObject>().Remove("Used By");
                    }

                    RedistributeReservations();
                    RepopulateKeyUsage();
                }
                /// <summary>
                /// Drops connections whose client is gone. It then recomputes each real client's
                /// Products as the union of its connections' products, logs what was released and
                /// acquired, and queues for removal every real client with no connection and every
                /// virtual client whose connection is gone.
                /// </summary>
                private void CleanupClientsAndConnections()
                {
                    //Remove any connections whose parent client no longer exists
                    foreach ( KeyValuePair<string, JToken> connection in ConnectionJson )
                    {
                        string ParentClient = connection.Value.Value<JObject>()["Parent Client"].ToString();
                        if ( ClientJson.GetValue(ParentClient) == null)
                        {
                            ConnectionJson.Remove(connection.Key);
                        }
                    }

                    // Go through clients
                    List<string> RemClients = new List<string>();
                    foreach ( KeyValuePair<string, JToken> client in ClientJson )
                    {
                        // Real clients carry no "Parent Connection"; virtual clients take the else
                        // branch.
                        if ( client.Value["Parent Connection"] == null)
                        {
                            //Check all connections that are children to this client
                            //And add their products to this list
                            bool bFoundConnection = false;
                            JObject distProducts = new JObject();
                            foreach (KeyValuePair<string, JToken> connection in ConnectionJson)
                            {
                                // A connection belongs to a client when its handle starts with the
                                // client's handle, the same prefix rule that GetClientStruct uses.
                                bool foundThisConnection = connection.Key.StartsWith(client.Key);
                                bFoundConnection |= foundThisConnection;
                                // Compute the products in use among all connections
                                if (foundThisConnection)
                                {
                                    foreach (KeyValuePair<string, JToken> product in connection.Value.Value<JObject>()["Products"].Value<JObject>())
                                    {
                                        // A missing or null value counts as NOT_IN_USE. Any other
                                        // value, even one marked as reservation-assigned on the
                                        // connection, becomes IN_USE_NO_RESERVATION_ASSIGNED at
                                        // client level, since reservations are handed out again
                                        // afterwards.
                                        if ( (product.Value.Value<int?>() ?? (int)LicenseUseCase.NOT_IN_USE) != (int)LicenseUseCase.NOT_IN_USE )
                                        {
                                            distProducts[product.Key]       = (int)LicenseUseCase.IN_USE_NO_RESERVATION_ASSIGNED;
                                        }
                                    }
                                }
                            }

                            //Scan through all products that this client knows it is using
                            //And log if any products are released
                            JObject clientProducts = client.Value.Value<JObject>("Products") ?? new JObject();
                            // Used only for the log text, for example "bob on PC1".
                            string clientName = client.Value.Value<string>("UserName") + " on " + client.Value.Value<string>("ComputerName");
                            string releasedProducts = "";
                            foreach (KeyValuePair<string, JToken> product in clientProducts)
                            {
                                // A product counts as released when the client's old map had it
                                // and the fresh union does not. With old {A, B} and connections
                                // now using {B, C}, this logs "released A" and the next loop logs
                                // "acquired C".
                                if ((distProducts.Value<int?>(product.Key) ?? (int)LicenseUseCase.NOT_IN_USE) == (int)LicenseUseCase.NOT_IN_USE)
                                {
                                    string productName = "";
                                    GetProductName(product.Key, out productName);
                                    releasedProducts += (releasedProducts.Length > 0 ? ", " : "") + productName;
                                }
                            }
                            if (releasedProducts.Length > 0)
                            {
                                releasedProducts = clientName + " released " + releasedProducts;
                                LogInfo(releasedProducts);
                            }

                            //Scan through all products that are being used, but the client doesn't know about
                            //And log if any products are acquired
                            string acquiredProducts = "";
                            // This is the reverse check: products in the fresh union that were
                            // absent or NOT_IN_USE in the old map.
                            foreach (KeyValuePair<string, JToken> product in distProducts)
                            {
                                if ( (clientProducts.Value<int?>(product.Key) ?? (int)LicenseUseCase.NOT_IN_USE) == (int)LicenseUseCase.NOT_IN_USE )
                                {
                                    string productName = "";
                                    GetProductName(product.Key, out productName);
                                    acquiredProducts += (acquiredProducts.Length > 0 ? ", " : "") + productName;
                                }
                            }
                            if (acquiredProducts.Length > 0)
                            {
                                acquiredProducts = clientName + " acquired " + acquiredProducts;
                                LogInfo(acquiredProducts);
                            }

                            // A copy of the union replaces the old map. Any earlier
                            // IN_USE_RESERVATION_ASSIGNED marks are therefore lowered to
                            // unreserved until RedistributeReservations runs.
                            client.Value.Value<JObject>()["Products"] = new JObject(distProducts);
                            // A real client with no connection handle starting with its key is
                            // queued, but its Products were still rewritten above.
                            if (!bFoundConnection)
                            {
                                RemClients.Add(client.Key);
                            }
                        }
                        else
                        {
                            // A virtual client's Products are left as they are; only its existence
                            // depends on its parent connection.
                            string ParentConnection = client.Value.Value<string>("Parent Connection") ?? "";
                            // If the connection doesn't exist, remove then client
                            if (ConnectionJson.GetValue(ParentConnection) == null)
                            {
                                RemClients.Add(client.Key);
                            }
                        }
                    }

                    //Remove any clients that have been marked for removing
                    foreach (string RemClient in RemClients)
                    {
                        // Removal is deferred to this loop so ClientJson is not changed while it
                        // is being enumerated.
                        ClientJson.Remove(RemClient);
                    }
                }
                /// <summary>
                /// Builds two indexes for the unassigned reservations: reservation to candidate
                /// clients, and client to product to reservations. It then repeats forced
                /// assignments until none remain. If unresolved reservations are left, it assigns
                /// one best pair and calls itself again. Each call marks one more reservation as
                /// used, and only unused reservations are indexed, so the recursion ends once every
                /// reservation is assigned or has no candidate.
                /// </summary>
                private void RedistributeReservations()
                {
                    //Approximate algorithm of what we are approaching here looks at number of matching
                    //reservations to total number of licenses for all unassigned reservations,
                    //It then chooses the lowest such ratio, and assigns it
                    //In the event there is a tie, it is sort of random who gets chosen

                    // Head <-> Tail Map from reservations to valid clients
                    JObject ReservationKeys = new JObject();
                    // Head <-> Tail Map from clients to reservations
                    JObject ClientKeys = new JObject();

                    // First find valid clients
                    foreach( KeyValuePair<string, JToken> reservation in ReservationJson)
                    {
                        // Assigned reservations are skipped, so a recursive call indexes only what
                        // is still free.
                        if (reservation.Value.Value<JObject>().GetValue("Used By") == null)
                        {
                            //Check for valid clients
                            foreach ( KeyValuePair<string, JToken> client in ClientJson)
                            {
                                if (ReservationValidForClient(reservation.Value.Value<JObject>(), client.Value.Value<JObject>(), null))
                                {
                                    if (ReservationKeys.GetValue(reservation.Key) == null)
                                    {
                                        ReservationKeys[reservation.Key] = new JObject();
                                    }
                                    if (ClientKeys.GetValue(client.Key) == null)
                                    {
                                        ClientKeys[client.Key] = new JObject();
                                    }
                                    // The value true marks set membership; only the keys are read.
                                    ReservationKeys[reservation.Key][client.Key] = true;

                                    // Create the reversed index
                                    string product = reservation.Value.Value<JObject>()["Product"].ToString();
                                    // Products are nested per client, so one client may have
                                    // several competing reservations for the same product.
                                    if (ClientKeys[client.Key].Value<JObject>().GetValue(product) == null)
                                    {
                                        ClientKeys[client.Key].Value<JObject>()[product] = new JObject();
                                    }
                                    ClientKeys[client.Key].Value<JObject>()[product].Value<JObject>()[reservation.Key] = true;
                                }
                            }
                        }
                    }

                    // Set whenever a pass makes a forced assignment, because each assignment can
                    // shrink other candidate sets and create new forced cases.
                    bool bContinueMultiscan = false;

                    do
                    {
                        bContinueMultiscan = false;
                        List<string> removeReservations = new List<string>();

                        //Go through each reservation
                        foreach ( KeyValuePair<string,JToken> constReservation in ReservationKeys)
                        {
                            // Every reservation in the index shares its product name with the
                            // pruning and assignment steps below.
                            var product = ReservationJson[constReservation.Key]["Product"].ToString();

                            // Candidates whose product state is not IN_USE_NO_RESERVATION_ASSIGNED
                            // are pruned. That covers clients not using the product and clients
                            // that already received a reservation for it in this or an earlier
                            // step.
                            List<string> removeClients = new List<string>();
                            foreach ( KeyValuePair<string, JToken> constClient in constReservation.Value.Value<JObject>())
                            {
                                // Remove the search value for the same client with a reservation that is not being used
                                if ((int?)ClientJson[constClient.Key]["Products"][product] != (int)LicenseUseCase.IN_USE_NO_RESERVATION_ASSIGNED)
                                {
                                    removeClients.Add(constClient.Key);
                                }
                            }
                            //Remove all invalid reservations
                            foreach (string removeClient in removeClients)
                            {
                                // Removal happens after enumeration of this reservation's
                                // candidates, since JObject enumeration does not allow changes.
                                constReservation.Value.Value<JObject>().Remove(removeClient);

                                //If there are no valid reservations anymore, remove the reservation too
                                if (constReservation.Value.Value<JObject>().Count == 0)
                                {
                                    // With no candidates left, the reservation leaves the index
                                    // and stays unassigned.
                                    removeReservations.Add(constReservation.Key);
                                }
                            }
                            // If there is exactly one valid client for a reservation, assign it
                            if ( constReservation.Value.Value<JObject>().Count == 1 )
                            {
                                // Exactly one candidate left, so the assignment is forced. For
                                // example, if R1 can only go to c1, c1 gets R1 and loses its other
                                // R1-product options.
                                bContinueMultiscan = true;
                                removeReservations.Add(constReservation.Key);
                                foreach ( KeyValuePair<string, JToken> constClient in constReservation.Value.Value<JObject>())
                                {
                                    //Remove the other reservations for the client
                                    ClientKeys[constClient.Key].Value<JObject>().Remove(product);

                                    // A client with no products left to match is removed from the
                                    // client index.
                                    if (ClientKeys.Value<JObject>(constClient.Key).Count == 0)
                                    {
                                        ClientKeys.Remove(constClient.Key);
                                    }

                                    // The client's state for this product becomes
                                    // IN_USE_RESERVATION_ASSIGNED, which makes the next pruning
                                    // pass drop it from every other reservation for the same
                                    // product.
                                    ReservationJson[constReservation.Key]["Used By"] = constClient.Key;
                                    ClientJson[constClient.Key]["Products"][product] =(int)LicenseUseCase.IN_USE_RESERVATION_ASSIGNED;
                                }
                            }
                        }

                        // Deferred so ReservationKeys is not changed while it is enumerated above.
                        foreach ( string removeReservation in removeReservations)
                        {
                            ReservationKeys.Remove(removeReservation);
                        }

                        // The client-side pass: a client needing a product that has exactly one
                        // remaining free reservation for it gets that reservation.
                        removeReservations = new List<string>();
                        //Go through each client
                        foreach (KeyValuePair<string,JToken> constClient in ClientKeys)
                        {
                            string Client = constClient.Key;
                            foreach (KeyValuePair<string,JToken> constProduct in constClient.Value.Value<JObject>() )
                            {
                                List<string> removeReserves = new List<string>();
                                string nonReservedProduct = constProduct.Key;
                                // Reservations taken in the reservation pass or earlier in this
                                // pass are dropped from the client's options first.
                                foreach (JProperty reservation in constProduct.Value)
                                {
                                    // Remove any reservations that are being used
                                    if (ReservationJson[reservation.Name]["Used By"] != null)
                                    {
                                        // Collected and removed afterwards, for the same
                                        // enumeration reason as above.
                                        removeReserves.Add(reservation.Name);
                                    }
                                }
                                foreach (string removeReserve in removeReserves)
                                {
                                    constProduct.Value.Value<JObject>().Remove(removeReserve);
                                }
                                // Now contains a set of products available to be used for the client.
                                if ( constProduct.Value.Value<JObject>().Count == 1 )
                                {
                                    //Only one reservation available for this product, so assign it.
                                    bContinueMultiscan = true;
                                    // The single remaining reservation is assigned and queued for
                                    // removal from the reservation index.
                                    foreach ( JProperty reservation in constProduct.Value)
                                    {
                                        removeReservations.Add( reservation.Name );
                                        ClientJson[Client]["Products"][nonReservedProduct] = (int)LicenseUseCase.IN_USE_RESERVATION_ASSIGNED;
                                        ReservationJson[reservation.Name]["Used By"] = Client;
                                    }
                                }
                            }
                        }

                        // Assignments from the client pass leave the reservation index here.
                        foreach ( string removeReservation in removeReservations)
                        {
                            ReservationKeys.Remove(removeReservation);
                        }
                    } while (bContinueMultiscan);

                    // Every free reservation has been resolved or has no candidate left, so
                    // nothing else needs a choice.
                    if ( ReservationKeys.Count == 0)
                    {
                        return;
                    }

                    // We couldn't make any matches that had a unique solution
                    // So pick the reservation and client pair with the fewest competing options
                    string nextSelectUser           = "";
                    string nextSelectReservation    = "";
                    // Zero works as an unset marker, since every real total is at least 2 (one
                    // candidate plus one option).
                    int nextSelectAmount = 0;
                    foreach (KeyValuePair<string, JToken> remainingConstReservation in ReservationKeys)
                    {
                        var product = ReservationJson[remainingConstReservation.Key]["Product"].ToString();
                        foreach (JToken constUser in remainingConstReservation.Value)
                        {
                            JProperty user = (JProperty)constUser;
                            // The total counts competing clients for the reservation plus
                            // competing reservations for that client and product. Say R1 and R2
                            // are both for P and both valid for c1 and c2, which both need P;
                            // every pair totals 2 + 2 = 4.
                            var amount = remainingConstReservation.Value.Value<JObject>().Count + ClientKeys[user.Name][product].Value<JObject>().Count;
                            // Strict less-than keeps the first pair met on a tie, in JObject
                            // insertion order. In the example, (R1, c1) wins. The recursive call
                            // then prunes c1 from R2, which forces R2 onto c2.
                            if ( amount < nextSelectAmount || nextSelectAmount == 0)
                            {
                                nextSelectReservation = remainingConstReservation.Key;
                                nextSelectUser = user.Name;

                                nextSelectAmount     = amount;
                            }
                        }
                    }

                    // The chosen client's product is marked reservation-assigned, so the recursive
                    // call prunes it from other reservations for the same product.
                    ReservationJson[nextSelectReservation]["Used By"]      = nextSelectUser;
                    var assignedProduct = ReservationJson[nextSelectReservation]["Product"];
                    ClientJson[nextSelectUser]["Products"][assignedProduct.ToString() ] = (int)LicenseUseCase.IN_USE_RESERVATION_ASSIGNED;

                    // The indexes are rebuilt from scratch in the recursive call rather than
                    // patched here.
                    RedistributeReservations();
                }
                /// <summary>
                /// Rebuilds each licensed product's "Used By" from scratch. For product P with
                /// reservations R1 and R2 and client c3 using P unreserved, the result is {"R1":1,
                /// "R2":1, "c3":1}. Clients holding a reservation are listed by reservation name,
                /// not by handle.
                /// </summary>
                private void RepopulateKeyUsage()
                {
                    // Actually Populate with usage now
                    // First put every client if they are using a license that
                    // they shouldn't be
                    foreach( KeyValuePair<string, JToken> keyInfo in KeyJson["LicenseInfo"].Value<JObject>() )
                    {
                        // Replaced on every call, so entries from an earlier rescan disappear.
                        keyInfo.Value["Used By"] = new JObject();
                        // Step 1. Look through all reservations if they are this name
                        // and have a valid client request
                        foreach (KeyValuePair<string,JToken> reservation in ReservationJson)
                        {
                            // Every reservation for the product is listed, whether or not it was
                            // assigned to a client.
                            if (((string)reservation.Value["Product"]).Equals(keyInfo.Key))
                            {
                                keyInfo.Value["Used By"][reservation.Key] = 1;
                            }
                        }

                        // Step 2. Look through all clients that hold the name
                        foreach (KeyValuePair<string,JToken> client in ClientJson)
                        {
                            // A missing product key gives null and does not match. Only unreserved
                            // use adds the client's own handle.
                            if (client.Value["Products"].Value<int?>(keyInfo.Key) == (int)LicenseUseCase.IN_USE_NO_RESERVATION_ASSIGNED )
                            {
                                keyInfo.Value["Used By"][client.Key] = 1;
                            }
                        }
                    }
                }
                /// <summary>
                /// The connection ID picks where the product is removed: names ending in "-Virt"
                /// plus digits are looked up as virtual clients in ClientJson, and everything else
                /// is looked up in ConnectionJson. The removal takes effect at the next Rescan,
                /// when the product is missing from the union.
                /// </summary>
                public bool ReleaseProduct(string Product, string ConnectionID)
                {
                    JObject Connection;
                    //Handle virtual clients
                    if (Regex.IsMatch(ConnectionID, "-Virt[0-9]+$"))
                    {
                        // The suffix test matches the generated virtual-client names. An ordained
                        // name without that suffix goes to the ConnectionJson lookup.
                        Connection = (JObject)ClientJson[ConnectionID];
                    }
                    else
                    {
                        // Regular connections keep their Products on the connection entry, not on
                        // the client.
                        Connection = (JObject)ConnectionJson[ConnectionID];
                    }
                    // A product not listed is left alone, so releasing it again changes nothing.
                    if (Connection["Products"][Product] != null)
                    {
                        ((JObject)Connection["Products"]).Remove(Product);
                    }

                    return true;
                }
                /// <summary>
                /// Releases each whitespace-separated product from the connection and logs the
                /// product names found. It returns false only when the string holds no product
                /// tokens at all.
                /// </summary>
                public bool ReleaseProducts( string Products, string ConnectionID )
                {
                    // A null separator array splits on whitespace, and RemoveEmptyEntries drops
                    // runs of spaces. For example "A  B\tC" gives ["A", "B", "C"].
                    string[] ProductArray = Products.Split((string[])null,StringSplitOptions.RemoveEmptyEntries);
                    string ListOfReleasedProducts = "";
                    foreach (string Product in ProductArray)
                    {
                        ReleaseProduct(Product, ConnectionID);
                        string Name;
                        GetProductName(Product, out Name);
                        // Products whose name lookup returns an empty string are released but left
                        // out of the log text.
                        if (Name.Length > 0)
                        {
                            if( ListOfReleasedProducts.Length > 0 )
                            {
                                ListOfReleasedProducts += ", ";
                            }
                            ListOfReleasedProducts += Name;
                        }
                        if( ListOfReleasedProducts.Length > 0 )
                        {
                            LogInfo("Released products {0}", ListOfReleasedProducts);
                        }
                    }
                    // The result depends only on whether any tokens were present, not on whether
                    // any release changed state.
                    if ( ProductArray.Length == 0)
                    {
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Three outcomes. An unknown product gives false with Allowed false. A product
                /// whose "Custom" string contains "LicenseServerDisabled" gives false with Allowed
                /// true. Otherwise both are true.
                /// </summary>
                private bool ProductExistsAndIsLicenseServer(string Product, out bool Allowed)
                {
                    Allowed = true;
                    if (KeyJson["LicenseInfo"].Value<JObject>(Product) == null)
                    {
                        Allowed = false;
                        return false;
                    }
                    if ( KeyJson["LicenseInfo"].Value<JObject>(Product).Value<string>("Custom").Contains("LicenseServerDisabled") )
                    {
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Returns true on the first reservation that ReservationValidForClient accepts for
                /// this client and product. This method does not itself check "Used By".
                /// </summary>
                private bool RequestCanUseReservation(JObject Client, string Product)
                {
                    foreach ( KeyValuePair<string,JToken> reservation in ReservationJson)
                    {
                        if (ReservationValidForClient(reservation.Value.Value<JObject>(), Client, Product))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Each wrapper below follows the same pattern: the lock serializes access to the
            /// shared state, Setup runs first, and the flag the inner call returns goes to Teardown
            /// as DidChange. Any new entry point needs the same three steps inside the lock.
            /// </summary>
            public void LockConnections(out int ReturnCode)
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.LockConnections(out ReturnCode);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// The lock state is read under the same lock, so it cannot change between Setup and
            /// Teardown.
            /// </summary>
            public void IsLocked(out bool locked)
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.IsLocked(out locked);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// The kick request arrives as an already parsed JObject, and the outcome comes back as
            /// ReturnCode.
            /// </summary>
            public void KickConnection(JObject KickRequest, out int ReturnCode)
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.KickConnection(KickRequest, out ReturnCode);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// Reservation changes pass through the same Setup and Teardown steps as every other
            /// call.
            /// </summary>
            public void RemoveReservation( string ReservationString, out int ReturnCode )
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.RemoveReservation(ReservationString, out ReturnCode);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// Reads reservations as a string under the lock. Teardown still receives whatever flag
            /// the inner call returns.
            /// </summary>
            public void GetReservationsAsString( out string ReservationsAsString )
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.GetReservationsAsString(out ReservationsAsString);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// Replaces reservations from a string. Whether Teardown acts depends on the flag the
            /// inner call returns.
            /// </summary>
            public void SetReservationsFromString( string ReservationsAsString )
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.SetReservationsFromString(ReservationsAsString);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// A name lookup that still goes through the lock, so it is serialized with every other
            /// call.
            /// </summary>
            public void GetProductName(string ProductString, out string ProductName)
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.GetProductName(ProductString, out ProductName);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// The option value comes back as a JToken, so callers must convert it to the type they
            /// expect.
            /// </summary>
            public void GetOption(string OptionName, out JToken TheOption)
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.GetOption(OptionName, out TheOption);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// The same machine hash that Init stores and GetServerInfo reports.
            /// </summary>
            public void GetComputerSHA(out string ComputerSHAOut)
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.GetComputerSHA(out ComputerSHAOut);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// The other server's install time and license file bytes are passed on together, and
            /// the outcome is returned as UpdateStatus.
            /// </summary>
            public void UpdateLicenseFile(long OtherServerInstallTime, List<byte> OtherServerLicenseFile, out UpdateStatus OutStatus)
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.UpdateLicenseFile(OtherServerInstallTime, OtherServerLicenseFile, out OutStatus);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// Products in use come back as a string for the given connection ID.
            /// </summary>
            public void GetConnectionProducts(out string ProductsInUse, string ConnectionID)
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.GetConnectionProducts(out ProductsInUse, ConnectionID);
                    Teardown(DidChange);
                }
            }

            /// <summary>
            /// The defaults pass empty strings. An empty OrdainedName makes the handler generate a
            /// "-Virt" name under the connection, and that name comes back through thisClient.
            /// </summary>
            public void AddVirtualClient(out string thisClient, string ConnectionHandle, string virtClientIP = "", string OrdainedName = "")
            {
                lock (LockObject)
                {
                    Setup();
                    bool DidChange = Internal.AddVirtualClient(out thisClient, ConnectionHandle, virtClientIP, OrdainedName);
                    Teardown(DidChange);
                }
            }
        }
    }
}
