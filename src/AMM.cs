using System;
using System.Security.Cryptography;
using System.Windows;

/// <summary>
/// These are const fields, so their values are copied into every assembly that reads them at
/// compile time. After changing a value, rebuild those assemblies too, or they keep the old
/// registry names.
/// </summary>
public class RegistryAccess
{

    /// <summary> 
    /// The name of the key in registry for this application
    /// </summary> 
    public const string SoftwareKey = "Software";

    /// <summary> 
    /// The name of company
    /// </summary> 
    public const string CompanyName = "SolveVel Software";

    /// <summary> 
    /// The name of application
    /// </summary> 
    public const string ApplicationName = "Audio Converter 3";

    /// <summary> 
    /// The key that stores product version
    /// </summary> 
    public const string ProductVersionKey = "";
}

/// <summary>
/// Static class specifying the product and product version for the license management, including the product version public key for license decoding.
/// </summary>
public class ProductParams
{
    /// <summary>
    /// Product Name. Used for displaying in dialogs of the license management.
    /// </summary>
    public const string ProductName = "SolveVel Audio Converter 3";

    /// <summary>
    /// Product ID consisting of 4 digits.
    /// </summary>
    public const string ProductID = "0213"; // 4 Digits

    /// <summary>
    /// Public key of this Product Version used for decoding the license key entered by the end user.
    /// </summary>
    public const string ProductKey = "YOUR_PRODUCT_KEY";

    /// <summary>
    /// Version of the Product Key.
    /// </summary>
    public const string ProductKeyVersion = "A";

    /// <summary>
    /// A unique string that identifies the product for the license management.
    /// </summary>
    public const string ProductKeyID = "CALRIVEX";

    /// <summary>
    /// These are just random strings used for additional internal resource randomizatons.
    /// </summary>
    public const string RandomString1 = "WarpController";
    public const string RandomString2 = "EncryptionModulatorModule";
    public const string RandomString3 = "ReplicatorService";
}
