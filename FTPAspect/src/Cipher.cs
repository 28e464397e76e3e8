/*
 * Advice methods for an aspect framework take the join-point details (namespace, class, member
 * name, timing, parameters, target instance) together with an IReflection helper. At BEFORE time
 * each resolves the target type and the overload, and then calls the intercepted member itself.
 * Encrypt replaces the first argument with Base64 cipher text before the call. Decrypt deciphers
 * the string the call returns. Both private helpers share Rijndael in CBC mode with a key derived
 * from a password and salt, and they return null when anything throws.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Interfaces;

namespace FTP.Aspect
{
    public class Cipher
    {
        /// <summary>
        /// Only the BEFORE timing does work: it returns whatever the intercepted member returns
        /// when called with its first argument encrypted, and any other timing returns a boxed 1.
        /// </summary>
        public static object Encrypt(string ns, string cl, string member, Interfaces.TypeOfMembers type, Interfaces.JPoint jp, Interfaces.Time time, Type ResultType, object ResultVal, Interfaces.Param[] Params, object OBJECT_THIS, IReflection ir)
        {
            if (time == Time.BEFORE)
            {
                Assembly myAssembly = ir.MyGetAssembly();
                Type miTipo;
                // An instance's runtime type is preferred, so a subclass instance resolves to its
                // own type. Static calls build the name from ns and cl, and the "namespace vacio"
                // marker means cl is used without a prefix.
                if (OBJECT_THIS != null)
                {
                    string name = OBJECT_THIS.GetType().FullName;
                    miTipo = ir.MyGetType(name);
                }
                else
                    if (ns.CompareTo("namespace vacio") == 0)
                        miTipo = ir.MyGetType(cl);
                    else
                        miTipo = ir.MyGetType(ns + '.' + cl);

                Type[] types; object[] args;
                // Types and values are filled in parallel, so getMethod picks the overload by
                // signature; for example, parameters (string, int) give types {string, int}.
                if (Params == null)
                {
                    types = new Type[] { };
                    args = null;
                }
                else
                {
                    types = new Type[Params.Length];
                    args = new object[Params.Length];

                    for (int i = 0; i < Params.Length; i++)
                    {
                        types[i] = Params[i].type;
                        args[i] = Params[i].val;
                    }

                }
                MethodBase method = ir.getMethod(miTipo, types, member);
                // The first argument must be a string or the cast throws; if encryption fails,
                // null is passed on in its place.
                string entrada = (string)args[0];
                // Password, salt, hash name, 2 iterations, IV and 256-bit key size must stay
                // identical to those in the Decrypt advice, or cipher text made here cannot be
                // read back.
                args[0] = Cipher.Encrypt(entrada, "PASSWORD_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 2, "1234567890123456", 256);
                
                return ir.MyInvoke(method, OBJECT_THIS, args);
            }
            return 1;
        }

        /// <summary>
        /// This mirrors the Encrypt advice, but it invokes the member first and deciphers the
        /// string it returns, so the caller gets plain text or null.
        /// </summary>
        public static object Decrypt(string ns, string cl, string member, Interfaces.TypeOfMembers type, Interfaces.JPoint jp, Interfaces.Time time, Type ResultType, object ResultVal, Interfaces.Param[] Params, object OBJECT_THIS, IReflection ir)
        {
            if (time == Time.BEFORE)
            {
                Assembly myAssembly = ir.MyGetAssembly();
                Type miTipo;
                if (OBJECT_THIS != null)
                {
                    string name = OBJECT_THIS.GetType().FullName;
                    miTipo = ir.MyGetType(name);
                }
                else
                    if (ns.CompareTo("namespace vacio") == 0)
                        miTipo = ir.MyGetType(cl);
                    else
                        miTipo = ir.MyGetType(ns + '.' + cl);

                Type[] types; object[] args;
                if (Params == null)
                {
                    types = new Type[] { };
                    args = null;
                }
                else
                {
                    types = new Type[Params.Length];
                    args = new object[Params.Length];

                    for (int i = 0; i < Params.Length; i++)
                    {
                        types[i] = Params[i].type;
                        args[i] = Params[i].val;
                    }

                }
                MethodBase method = ir.getMethod(miTipo, types, member);
                // The intercepted member must return a string, because the cast throws on any
                // other type.
                string entrada = (string)ir.MyInvoke(method, OBJECT_THIS, args);

                return Decrypt(entrada, "PASSWORD_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 2, "1234567890123456", 256);
            }
            return 1;
        }

        private static string Encrypt(string PlainText, string Password, string SaltValue, string hashAlgorithm, int PasswordIterations, string InitialVector, int KeySize)
        {
            try
            {
                // The 16 ASCII characters give a 16-byte (128-bit) IV, which matches the 128-bit
                // block that Rijndael uses by default.
                byte[] InitialVectorBytes = Encoding.ASCII.GetBytes(InitialVector);
                byte[] SaltValueBytes = Encoding.ASCII.GetBytes(SaltValue);
                byte[] PlainTextBytes = Encoding.UTF8.GetBytes(PlainText);
                PasswordDeriveBytes DerivedPassword = new PasswordDeriveBytes(Password, SaltValueBytes, hashAlgorithm, PasswordIterations);
                // With KeySize 256, 256 / 8 = 32 key bytes are derived deterministically from the
                // password, salt, hash and iterations, so Decrypt rebuilds the same key.
                byte[] KeyBytes = DerivedPassword.GetBytes(KeySize / 8);
                RijndaelManaged SymmetricKey = new RijndaelManaged();

                SymmetricKey.Mode = CipherMode.CBC;
                ICryptoTransform Encryptor = SymmetricKey.CreateEncryptor(KeyBytes, InitialVectorBytes);

                MemoryStream MemStream = new MemoryStream();

                CryptoStream CryptStream = new CryptoStream(MemStream, Encryptor, CryptoStreamMode.Write);

                CryptStream.Write(PlainTextBytes, 0, PlainTextBytes.Length);
                // FlushFinalBlock pads and writes the last block; it must run before ToArray, or
                // the tail of the cipher text would be missing.
                CryptStream.FlushFinalBlock();
                byte[] CipherTextBytes = MemStream.ToArray();
                MemStream.Close();
                CryptStream.Close();
                string CipherText = Convert.ToBase64String(CipherTextBytes);
                return CipherText;
            }
            catch
            {
                // Any failure, including a null PlainText, yields null instead of an exception.
                return null;
            }
        }

        private static string Decrypt(string CipherText, string Password, string SaltValue, string HashAlgorithm, int PasswordIterations, string InitialVector, int KeySize)
        {
            try
            {
                byte[] InitialVectorBytes = Encoding.ASCII.GetBytes(InitialVector);
                byte[] SaltValueBytes = Encoding.ASCII.GetBytes(SaltValue);
                byte[] CipherTextBytes = Convert.FromBase64String(CipherText);
                PasswordDeriveBytes DerivedPassword = new PasswordDeriveBytes(Password, SaltValueBytes, HashAlgorithm, PasswordIterations);
                byte[] KeyBytes = DerivedPassword.GetBytes(KeySize / 8);
                RijndaelManaged SymmetricKey = new RijndaelManaged();
                SymmetricKey.Mode = CipherMode.CBC;
                ICryptoTransform Decryptor = SymmetricKey.CreateDecryptor(KeyBytes, InitialVectorBytes);
                MemoryStream MemStream = new MemoryStream(CipherTextBytes);
                CryptoStream CryptStream = new CryptoStream(MemStream, Decryptor, CryptoStreamMode.Read);

                // The cipher text length is enough for the buffer, because padded plain text is
                // never longer than the cipher text; once padding is stripped, fewer bytes come
                // back.
                byte[] PlainTextBytes = new byte[CipherTextBytes.Length];
                int ByteCount = 0, ReadCount;
                // The loop is needed because Read may return fewer bytes than requested; it stops
                // when Read returns 0.
                while ((ReadCount = CryptStream.Read(PlainTextBytes, ByteCount, PlainTextBytes.Length - ByteCount)) > 0)
                    ByteCount += ReadCount;

                MemStream.Close();
                CryptStream.Close();
                // Only ByteCount bytes are decoded, so the unused zero bytes at the end of the
                // buffer are left out of the result.
                string OriginalText = Encoding.UTF8.GetString(PlainTextBytes, 0, ByteCount);
                return OriginalText;
            }
            catch
            {
                return null;
            }
        }
        
    }
}
