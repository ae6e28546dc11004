/*
 * Gives managed callers access to a native licensing library. The constructor loads the DLL from
 * beside the executable or from its Dll subfolder, initializes it, and can ask it to load its own
 * localization. NewHandle spawns native instances, keeping the first as MainHandle and every one
 * in a list that Dispose destroys. Most queries use two calls: a native function prepares a
 * response and reports its size, then LicenseDll_GetResponse copies that many bytes into a managed
 * buffer. IsValid checks the DLL's embedded signature and certificate names, and EncryptData and
 * DecryptData wrap the native AES calls in a fixed framing layout.
 */
using Security.WinTrust;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SoftwareManager
{
    public class LicenseDLLWrapper : IDisposable
    {
        /// <summary>
        /// Every handle returned by NewHandle is added here, and Dispose destroys each one; this
        /// class only ever adds to the list.
        /// </summary>
        private List<int> Handles;

        /// <summary>
        /// Stays -1 until the first NewHandle call.
        /// </summary>
        private int _MainHandle = -1;
        public int MainHandle
        {
            get => _MainHandle;
            protected set => _MainHandle = value;
        }

        public LicenseDLLWrapper(bool Localize)
        {
            string licenseDllLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            licenseDllLocation = Path.Combine(licenseDllLocation, "License.dll");

            // The fallback below runs only when TryLoad reports failure for the copy beside the
            // executable.
            if (!Core.Library.TryLoad(licenseDllLocation))
            {
                string exe_path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dll\\");
                // Prepending the Dll folder to this process's PATH lets the loader find the
                // library and any DLLs it depends on in that folder.
                Environment.SetEnvironmentVariable("PATH", exe_path + ";" + Environment.GetEnvironmentVariable("PATH"));
                licenseDllLocation = Path.Combine(exe_path, "License.dll");
                Core.Library.Load(licenseDllLocation);
            }

            Handles = new List<int>();
            // Must run before any instance is spawned; its return code is not checked.
            NativeMethods.LicenseDll_Init();

            if (Localize)
            {
                NativeMethods.LicenseDll_LoadLocalizationYourself();
            }
        }

        /// <summary>
        /// Reports true with an empty message on Windows versions whose major number is below 6,
        /// without checking anything. Otherwise it returns true only when the signature check
        /// passes and both certificate name checks hold. ErrorMessage receives the trust result's
        /// name or the exception text when the method fails.
        /// </summary>
        public bool IsValid(out string ErrorMessage)
        {
            ErrorMessage = "";
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major < 6)
            {
                return true;
            }

            bool tempSign = true;
            try
            {
                // Looks for the file the same way the constructor does, but tests for the file's
                // existence instead of trying to load it.
                string licenseDllLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                licenseDllLocation = Path.Combine(licenseDllLocation, "License.dll");
                if (!File.Exists(licenseDllLocation))
                {
                    string exe_path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dll\\");
                    licenseDllLocation = Path.Combine(exe_path, "License.dll");
                }

                // Throws when the file has no signature; the catch below then turns the result
                // into false.
                X509Certificate cert = X509Certificate.CreateFromSignedFile(licenseDllLocation);
                X509Certificate2 cert2 = new X509Certificate2(cert);
                WinVerifyTrustResult verifyTrustResult = WinTrust.InspectEmbeddedSignature(licenseDllLocation);

                // ProviderUnknown is accepted alongside Success; any other result fails
                // immediately, and its enum name becomes the message.
                if (verifyTrustResult != WinVerifyTrustResult.Success && verifyTrustResult != WinVerifyTrustResult.ProviderUnknown)
                {
                    ErrorMessage = verifyTrustResult.ToString();
                    return false;
                }

                // The subject only has to start with the expected publisher name, while the issuer
                // below must match the full string exactly.
                tempSign &= cert2.SubjectName.Name != null && cert2.SubjectName.Name.StartsWith("CN=DALRIVO A/S, O=DALRIVO A/S", StringComparison.Ordinal);
                tempSign &= cert2.Issuer.Equals("CN=DigiCert Trusted G4 Code Signing RSA4096 SHA384 2021 CA1, O=\"DigiCert, Inc.\", C=US");
            }
            catch (Exception ex)
            {
                // Any exception in the checks, such as a missing file or a malformed certificate,
                // makes the result false and puts the full exception text in the message.
                tempSign = false;
                ErrorMessage = ex.ToString();
            }

            return tempSign;
        }
        /// <summary>
        /// Returns the native instance handle, which callers pass as Handle to the other methods.
        /// </summary>
        public int NewHandle()
        {
            int handle = NativeMethods.LicenseDll_SpawnInstance();
            // Because Handles only grows, only the first handle spawned becomes MainHandle.
            if (Handles.Count == 0)
            {
                MainHandle = handle;
            }

            Handles.Add(handle);
            return handle;
        }


        /// <summary>
        /// Values are numbered from 0 in declaration order, and native return codes are cast
        /// straight to this type, so the order must match the library's codes. Codes outside the
        /// range keep their numeric value after the cast.
        /// </summary>
        public enum DllResponse
        {
            LICENSE_ERROR_NONE,
            LICENSE_ERROR_INVALID_IDENTIFIER,
            LICENSE_ERROR_FILE_NOT_FOUND,
            LICENSE_ERROR_COULD_NOT_OPEN_FILE,
            LICENSE_ERROR_CRYPTOFAIL,
            LICENSE_ERROR_SIGNATURE_INVALID,
            LICENSE_ERROR_TEMP_EXPIRATION_TAMPER,
            LICENSE_ERROR_TEMP_EXPIRED,
            LICENSE_ERROR_INSTANCE_ALREADY_INITIALIZED,
            LICENSE_ERROR_KEYFILE_CORRUPT,
            LICENSE_ERROR_INSTANCE_HAS_NO_FILE,
            LICENSE_ERROR_WRONG_KEY_ACTIVATION,
            LICENSE_ERROR_WRONG_COMPUTER_ACTIVATION,
            LICENSE_ERROR_NOT_ACTIVATED,
            LICENSE_ERROR_INVALID_ACTIVATION_FILE,
            LICENSE_ERROR_COULD_NOT_WRITE_FILE,
            LICENSE_ERROR_INSTANCE_HAS_NO_LICENSE,
            LICENSE_ERROR_RETURN_BUFFER_NOT_EMPTY,
            LICENSE_ERROR_UDP_SOCKET_ERROR,
            /// <summary>
            /// An alias for 0, so it compares equal to LICENSE_ERROR_NONE.
            /// </summary>
            LICENSE_OK = LICENSE_ERROR_NONE,
        }
        public DllResponse CheckFile(int Handle, string FilePath)
        {
            // The native side takes a char pointer, so the path is sent as UTF-8 bytes with an
            // explicit terminating NUL. For example, "a.lic" becomes 6 bytes.
            byte[] path = Encoding.UTF8.GetBytes(FilePath + "\0");
            return (DllResponse)NativeMethods.LicenseDll_CheckFile(Handle, path);
        }
        public void Dispose()
        {
            // Destroys handles but does not clear the list or reset MainHandle.
            foreach (int item in Handles)
            {
                NativeMethods.LicenseDll_DestroyInstance(item);
            }
        }
        public void DestroyInstance(int Handle)
        {
            NativeMethods.LicenseDll_DestroyInstance(Handle);
        }
        /// <summary>
        /// Returns LICENSE_ERROR_NONE whatever the two native calls report; only Output carries the
        /// result. An empty LicenseQuery is passed through as an empty string.
        /// </summary>
        public DllResponse GetLicenseInfo(int Handle, out string Output, string LicenseQuery = "")
        {
            unsafe
            {
                uint bufferSize = 0;
                // The first call prepares the answer inside the library and writes only its length
                // into bufferSize.
                _ = NativeMethods.LicenseDll_GetLicenseInfo(Handle, &bufferSize, LicenseQuery);
                byte[] buff = new byte[bufferSize];

                // When bufferSize is 0 the array is empty, fixed yields a null pointer, and Output
                // ends up as an empty string.
                fixed (byte* buffPt = buff)
                {
                    _ = NativeMethods.LicenseDll_GetResponse(buffPt, bufferSize);
                }

                // Every byte the library reports is decoded with Encoding.Default, including any
                // trailing NUL it counted.
                Output = Encoding.Default.GetString(buff);

            }

            return DllResponse.LICENSE_ERROR_NONE;
        }
        public DllResponse UpdateLicenseFile(int Handle, bool Hidden)
        {
            // Hidden is passed as the native PreserveFileTimes argument.
            return (DllResponse)NativeMethods.LicenseDll_UpdateLicenseFile(Handle, Hidden);
        }
        public DllResponse MergeLicenseFileMem(int Handle, byte[] OtherLicenseFileData, out uint DidSomething)
        {
            uint output = 0;
            int result;
            unsafe
            {
                fixed (byte* pOtherLicenseFileData = OtherLicenseFileData)
                {
                    // ForceUpgrade is always true here. Count() on an array equals its Length, and
                    // a null array throws ArgumentNullException at this point.
                    result = NativeMethods.LicenseDll_MergeLicenseFilesMem(Handle, pOtherLicenseFileData, (uint)OtherLicenseFileData.Count(), true, &output);
                }
            }

            // Whatever flag the library wrote, or 0 if it wrote nothing.
            DidSomething = output;
            return (DllResponse)result;
        }
        public DllResponse GetComputerIdentification(out string Output)
        {
            unsafe
            {
                uint bufferSize = 0;
                // Same two-call pattern as GetLicenseInfo; the status codes are discarded and the
                // method always reports success.
                _ = NativeMethods.LicenseDll_GetComputerIdentification(&bufferSize);
                byte[] buff = new byte[bufferSize];
                fixed (byte* buffPt = buff)
                {
                    _ = NativeMethods.LicenseDll_GetResponse(buffPt, bufferSize);
                }
                Output = Encoding.Default.GetString(buff);
                return DllResponse.LICENSE_ERROR_NONE;
            }
        }
        public DllResponse TranslateErrorCode(out string errorText, int errorCode)
        {
            unsafe
            {
                byte* output;
                // The library allocates the text and returns a pointer to it through output.
                NativeMethods.LicenseDll_TranslateErrorCode(&output, errorCode);
                // The text must be copied into a managed string before the buffer is released on
                // the next line; a null pointer gives a null errorText.
                errorText = Marshal.PtrToStringAnsi((IntPtr)output);
                NativeMethods.LicenseDll_ReleaseBuffer(output);
            }

            return DllResponse.LICENSE_ERROR_NONE;
        }
        public DllResponse ScanForServers(out string Output)
        {
            unsafe
            {
                uint bufferSize = 0;
                // Same two-call pattern: the scan result is prepared first, then fetched by size.
                _ = NativeMethods.LicenseDll_ScanForServers(&bufferSize);
                byte[] buff = new byte[bufferSize];
                fixed (byte* buffPt = buff)
                {
                    _ = NativeMethods.LicenseDll_GetResponse(buffPt, bufferSize);
                }
                Output = Encoding.Default.GetString(buff);
                return DllResponse.LICENSE_ERROR_NONE;
            }
        }
        /// <summary>
        /// Native status codes are discarded here; CompressedData's length is whatever size the
        /// library reported, and an empty RawData is passed as a null pointer with length 0.
        /// </summary>
        public DllResponse CompressData(out byte[] CompressedData, byte[] RawData)
        {
            unsafe
            {

                uint bufferSize = 0;
                fixed (byte* rawDataPt = RawData)
                {
                    _ = NativeMethods.LicenseDll_CompressData(rawDataPt, (uint)RawData.Length, &bufferSize);
                }
                CompressedData = new byte[bufferSize];
                fixed (byte* buffPt = CompressedData)
                {
                    _ = NativeMethods.LicenseDll_GetResponse(buffPt, bufferSize);
                }
            }
            return DllResponse.LICENSE_ERROR_NONE;
        }
        public DllResponse UncompressData(out byte[] UncompressedData, byte[] RawData)
        {
            unsafe
            {
                uint bufferSize = 0;
                fixed (byte* rawDataPt = RawData)
                {
                    // The library writes the uncompressed size into bufferSize, which sizes
                    // UncompressedData before the bytes are fetched.
                    _ = NativeMethods.LicenseDll_UncompressData(rawDataPt, (uint)RawData.Length, &bufferSize);
                }
                UncompressedData = new byte[bufferSize];
                fixed (byte* buffPt = UncompressedData)
                {
                    _ = NativeMethods.LicenseDll_GetResponse(buffPt, bufferSize);
                }
            }
            return DllResponse.LICENSE_ERROR_NONE;
        }

        /// <summary>
        /// Rejects empty data, keys that are not 32 bytes, and IVs that are not 16 bytes with
        /// LICENSE_ERROR_CRYPTOFAIL, leaving output empty. On success, output holds the encrypted
        /// framed buffer, whose length is always a multiple of 16.
        /// </summary>
        public DllResponse EncryptData(out byte[] output, byte[] data, byte[] aesKey, byte[] iv)
        {
            output = new byte[0];
            if (data == null || data.Length == 0) return DllResponse.LICENSE_ERROR_CRYPTOFAIL;
            if (aesKey == null || aesKey.Length != 32) return DllResponse.LICENSE_ERROR_CRYPTOFAIL;
            if (iv == null || iv.Length != 16) return DllResponse.LICENSE_ERROR_CRYPTOFAIL;

            byte[] temporaryIv = new byte[16];
            // Pads the 4-byte length plus the data up to a multiple of 16. For 10 data bytes, 14 %
            // 16 = 14 gives 2 padding bytes and a 32-byte frame. For 12 bytes, 16 % 16 = 0 gives a
            // full 16 bytes and a 48-byte frame.
            byte[] padding = new byte[16 - (data.Length + 4) % 16];
            uint dataSize = (uint)data.Length;

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(temporaryIv);
                rng.GetBytes(padding);
            }

            // Layout: 16 random bytes, the 4-byte data length, the data, then the random padding;
            // DecryptData reads the length at offset 16 and the data from offset 20.
            byte[] dataToEncrypt = new byte[temporaryIv.Length + 4 + data.Length + padding.Length];
            int pos = 0;
            temporaryIv.CopyTo(dataToEncrypt, pos); pos += temporaryIv.Length;
            // BitConverter uses the machine's byte order, and DecryptData reads the value back
            // with BitConverter.ToInt32 on the same assumption.
            BitConverter.GetBytes(dataSize).CopyTo(dataToEncrypt, pos); pos += 4;
            data.CopyTo(dataToEncrypt, pos); pos += data.Length;
            padding.CopyTo(dataToEncrypt, pos); pos += padding.Length;

            // The output buffer is the same size as the framed input, because the frame is already
            // block-aligned.
            output = new byte[dataToEncrypt.Length];

            unsafe
            {
                fixed (byte* outPt = output, dptr = dataToEncrypt, kptr = aesKey, iptr = iv)
                {
                    // The native return value is ignored; the method reports success once the call
                    // returns.
                    LicenseDLLWrapper.NativeMethods.LicenseDll_AESEncryptData(
                        outPt,
                        dptr, (uint)dataToEncrypt.Length,
                        kptr, (uint)aesKey.Length,
                        iptr);
                }
            }


            return DllResponse.LICENSE_ERROR_NONE;
        }

        /// <summary>
        /// Applies the same argument checks as EncryptData. It then undoes the framing: the length
        /// is read from offset 16, and that many bytes are copied from offset 20.
        /// </summary>
        public DllResponse DecryptData(out byte[] output, byte[] data, byte[] aesKey, byte[] iv)
        {
            output = new byte[0];
            if (data == null || data.Length == 0) return DllResponse.LICENSE_ERROR_CRYPTOFAIL;
            if (aesKey == null || aesKey.Length != 32) return DllResponse.LICENSE_ERROR_CRYPTOFAIL;
            if (iv == null || iv.Length != 16) return DllResponse.LICENSE_ERROR_CRYPTOFAIL;

            // Decrypted bytes go into a buffer as long as the ciphertext, because the framing is
            // removed afterwards.
            byte[] temporaryData = new byte[data.Length];
            unsafe
            {
                fixed (byte* outPt = temporaryData, dptr = data, kptr = aesKey, iptr = iv)
                {
                    LicenseDLLWrapper.NativeMethods.LicenseDll_AESDecryptData(
                            outPt,
                            dptr, (uint)data.Length,
                            kptr, (uint)aesKey.Length,
                            iptr);
                }
            }

            // For a 48-byte ciphertext made from 12 data bytes, this reads 12, and bytes 20 to 31
            // become the output.
            int originalLength = BitConverter.ToInt32(temporaryData, 16);
            output = new byte[originalLength];
            // If the key or data is wrong, the length read above can be garbage. A negative value
            // makes the allocation above throw, and a value past the buffer end makes this copy
            // throw; input shorter than 20 bytes makes ToInt32 throw.
            Array.Copy(temporaryData, 20, output, 0, originalLength);

            return DllResponse.LICENSE_ERROR_NONE;
        }

        // Show a simple UI for connecting to a server
        public DllResponse ShowLicenseServerUI(string Options)
        {
            // Uses this process's main window as the parent, which is IntPtr.Zero when the process
            // has no main window.
            return (DllResponse)NativeMethods.LicenseDll_ShowLicenseServerUI(Process.GetCurrentProcess().MainWindowHandle, Options);
        }

        /// <summary>
        /// Parent is the window handle the activation dialog is shown over, and Handle selects the
        /// native instance.
        /// </summary>
        public DllResponse ActivationUI(IntPtr Parent, int Handle, bool LongExplanation)
        {
            return (DllResponse)NativeMethods.LicenseDll_ActivateUI(Parent, Handle, LongExplanation);
        }

        public DllResponse ConnectToServer(int Handle, string ServerIP, int Port, string LocalIP, int ConnectionType, int ConnectTimeout)
        {
            return (DllResponse)NativeMethods.LicenseDll_ConnectToServer(Handle, ServerIP, Port, LocalIP, ConnectionType, ConnectTimeout);
        }

        //After the connection try to see the server information
        public DllResponse GetServerInfo(int Handle, out int ResponseSize)
        {
            return (DllResponse)NativeMethods.LicenseDll_GetServerInfo(Handle, out ResponseSize);
        }

        //After the connection try to see if there is a new SW release
        public DllResponse GetAvailableSWUpdate(int Handle, out int ResponseSize)
        {
            // Like GetServerInfo, this only returns the size; pass ResponseSize to GetResponse to
            // read the text.
            return (DllResponse)NativeMethods.LicenseDll_GetAvailableSWUpdate(Handle, out ResponseSize);
        }

        //Download the latest software release
        public DllResponse GetLatestSWInstaller(int Handle, out int ResponseSize)
        {
            return (DllResponse)NativeMethods.LicenseDll_GetLatestSWInstaller(Handle, out ResponseSize);
        }

        //When any function above has been called then the response buffer contains information.
        //The supplied Buffer size decides how many bytes to read from the buffer
        public DllResponse GetResponse(out string Output, uint BufferSize)
        {
            // Unlike the other buffered methods, this returns the native status of the copy;
            // BufferSize normally comes from one of the size-reporting calls above.
            unsafe
            {
                byte[] buff = new byte[BufferSize];
                int result;
                fixed (byte* buffPt = buff)
                {
                    result = NativeMethods.LicenseDll_GetResponse(buffPt, BufferSize);
                }

                Output = Encoding.Default.GetString(buff);

                return (DllResponse)result;
            }
        }

        /// <summary>
        /// Every entry binds by the module name "License" with the cdecl convention, so calls
        /// resolve against the library loaded in the constructor.
        /// </summary>
        private static class NativeMethods
        {
            // int LicenseDll_Init();
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_Init();

            // int DllLocalizationInit();
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int DllLocalizationInit();

            // int LicenseDll_LoadLocalizationYourself();
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_LoadLocalizationYourself();

            // int LicenseDll_SpawnInstance();
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_SpawnInstance();

            // int LicenseDll_DestroyInstance(int InstanceHandle);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_DestroyInstance(int InstanceHandle);
            //------------------------------------------------------------
            //TYPE1-LICENSE FILE STUFF
            //int LicenseDll_CheckFile(char *LicenseFilePath);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl)]
            public static extern int LicenseDll_CheckFile(int InstanceHandle, byte[] LicenseFilePath);

            // int LicenseDll_DumpActivationRequest(string ActivationRequestDumpPath);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_DumpActivationRequest(int InstanceHandle, [MarshalAs(UnmanagedType.LPStr)] string ActivationRequestDumpPath);

            // int LicenseDll_ActivateLicense(string ActivationFilePath, bool CheckComputer);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_ActivateLicense(int InstanceHandle, [MarshalAs(UnmanagedType.LPStr)] string ActivationFilePath, bool CheckComputer);

            // int LicenseDll_DumpLicenseFile(string NewFilePath);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_DumpLicenseFile(int InstanceHandle, [MarshalAs(UnmanagedType.LPStr)] string NewFilePath);

            // int LicenseDll_UpdateLicenseFile(bool PreserveFileTimes);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_UpdateLicenseFile(int InstanceHandle, bool PreserveFileTimes);

            // int LicenseDll_GetLicenseInfo(uint *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_GetLicenseInfo(int InstanceHandle, uint* ResponseSize, [MarshalAs(UnmanagedType.LPStr)] string LicenseQuery);

            // int LicenseDll_GetResponseSize(uint *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_GetResponseSize(uint* ResponseSize);

            // int LicenseDll_GetResponse(char *OutputBuffer, uint BufferSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_GetResponse(byte* OutputBuffer, uint BufferSize);

            // int LicenseDll_GetComputerIdentification(uint *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_GetComputerIdentification(uint* ResponseSize);

            // int LicenseDll_CompressData(const unsigned char *DataPointer, const unsigned int DataSize, uint *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_CompressData(byte* DataPointer, uint DataSize, uint* ResponseSize);

            // int LicenseDll_UncompressData(unsigned char *DataPointer, const unsigned int DataSize, uint *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_UncompressData(byte* DataPointer, uint DataSize, uint* ResponseSize);

            // int LicenseDll_ScanForServers(uint *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_ScanForServers(uint* ResponseSize);
            
            // int LicenseDll_MergeLicenseFilesMem(int InstanceHandle, unsigned char *OtherLicenseFileData, const uint DataSize, bool ForceUpgrade, uint *SomethingHappened);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_MergeLicenseFilesMem(int InstanceHandle, byte* OtherLicenseFileData, uint DataSize, bool ForceUpgrade, uint* DidSomething);
            //------------------------------------------------------------
            //int LicenseDll_ShowLicenseServerUI(HWND Parent, const char *connectionInfo);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public unsafe static extern int LicenseDll_ShowLicenseServerUI(IntPtr pParent, [MarshalAs(UnmanagedType.LPStr)] string connectionInfo);

            //int LicenseDll_ActivateUI(HWND Parent, int InstanceHandle, bool LongExplanation);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_ActivateUI(IntPtr Parent, int InstanceHandle, bool LongExplanation);

            // int LicenseDll_TranslateErrorCode(char * *ReturnedBuffer, const int ErrorCode);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_TranslateErrorCode(byte** ReturnedBuffer, int ErrorCode);

            // int LicenseDll_ReleaseBuffer(const char *ReturnedBuffer);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_ReleaseBuffer(byte* ReturnedBuffer);

            //int LicenseDll_ConnectToServer(int InstanceHandle, const char *ServerIP, int Port, const char *LocalIP, int ConnectionType, int ConnectTimeout);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_ConnectToServer(int InstanceHandle, [MarshalAs(UnmanagedType.LPStr)] string ServerIP, int Port, [MarshalAs(UnmanagedType.LPStr)] string LocalIP, int ConnectionType, int ConnectTimeout);

            //int LicenseDll_GetServerInfo(int InstanceHandle, int *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_GetServerInfo(int InstanceHandle, out int ResponseSize);

            //int LicenseDll_GetAvailableSWUpdate(int InstanceHandle, int *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_GetAvailableSWUpdate(int InstanceHandle, out int ResponseSize);

            //int LicenseDll_GetLatestSWInstaller(int InstanceHandle, int *ResponseSize);
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int LicenseDll_GetLatestSWInstaller(int InstanceHandle, out int ResponseSize);

            /// <summary>
            /// Callers in this class always supply an output buffer the same length as dataSize.
            /// </summary>
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_AESEncryptData(byte* output, byte* ptrData, uint dataSize, byte* ptrAESKey, uint keySize, byte* ptrAESIv);

            /// <summary>
            /// DecryptData passes the whole ciphertext and an output buffer of the same length; the
            /// framing is parsed on the managed side.
            /// </summary>
            [DllImport("License", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern unsafe int LicenseDll_AESDecryptData(byte* output, byte* ptrData, uint dataSize, byte* ptrAESKey, uint keySize, byte* ptrAESIv);
        }
    }
}
