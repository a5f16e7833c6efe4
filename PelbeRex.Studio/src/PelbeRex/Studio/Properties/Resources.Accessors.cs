/*
 * Gives the rest of the program typed, by-method access to 51 resource entries, 22 read as bitmaps
 * and 29 as strings. Each accessor is a single pass-through to the class's ResourceManager with
 * resourceCulture, keyed by a string literal identical to the method's name. That literal, not the
 * method name, is what gets looked up, so an entry renamed in the .resx makes its accessor return
 * null at run time with no build error. Nothing is cached here: every call does a fresh lookup,
 * and ResourceManager's culture fallback decides which .resx variant answers.
 */
namespace PelbeRex.Studio.Properties {
    
    /// <summary>
    ///   The accessors the code calls by method. Each one reads the entry of its own name from the
    ///   .resx: an image entry (the placeholder image) or a string entry whose value is that name.
    /// </summary>
    internal partial class Resources {
        
        /// <summary>
        /// GetObject searches resourceCulture (the current UI culture when it is null), then its
        /// parent cultures, then the neutral resources. It gives null when no level holds the name,
        /// and the cast lets that null through, so callers of these bitmap accessors have to cope
        /// with a null image. When no neutral resources can be found at all, it throws
        /// MissingManifestResourceException instead.
        /// </summary>
        internal static System.Drawing.Bitmap ixrwBJsrWv() {
            // If the entry exists but holds something other than a Bitmap, the explicit cast
            // throws InvalidCastException here rather than returning null.
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ixrwBJsrWv", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap WUbNPg7Wiy() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("WUbNPg7Wiy", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap VagNGAnHQX() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("VagNGAnHQX", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap fFJwMdQDrQ() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("fFJwMdQDrQ", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap NMswkm0jYP() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("NMswkm0jYP", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap tOqN0QVZEg() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("tOqN0QVZEg", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap jRowLi6Sb9() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("jRowLi6Sb9", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap O0FAkOtBVe() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("O0FAkOtBVe", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap IqfAS7oRV0() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("IqfAS7oRV0", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap oLUNVcOhGj() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("oLUNVcOhGj", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap LpwNRoQZh9() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("LpwNRoQZh9", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap smVAG6UuSj() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("smVAG6UuSj", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap nn2Ndl4J2f() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("nn2Ndl4J2f", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap RLSAR0f924() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("RLSAR0f924", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap itYNotGUkQ() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("itYNotGUkQ", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap QC5NgsGnCY() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("QC5NgsGnCY", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap sfYNaWhpC1() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("sfYNaWhpC1", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap a5nNM855TQ() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("a5nNM855TQ", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap GTONy1V55K() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("GTONy1V55K", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap NKqNSRXDwV() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("NKqNSRXDwV", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap ubsNLZeHlT() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ubsNLZeHlT", resourceCulture)));
        }
        
        internal static System.Drawing.Bitmap qsLNZdnLJA() {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject("qsLNZdnLJA", resourceCulture)));
        }
        
        /// <summary>
        /// Unlike the bitmap accessors, string lookups need no cast. GetString itself throws
        /// InvalidOperationException when the entry holds a non-string value, and gives null when
        /// the name is absent at every culture level.
        /// </summary>
        internal static string PgDwzEmt2f() {
            // The text follows resourceCulture: a satellite .resx for that culture overrides the
            // neutral entry of the same name, and a name missing from the satellite silently falls
            // back to the neutral value.
            return ResourceManager.GetString("PgDwzEmt2f", resourceCulture);
        }
        
        internal static string fUSNU2IS8X() {
            return ResourceManager.GetString("fUSNU2IS8X", resourceCulture);
        }
        
        internal static string gcbNBhMnYr() {
            return ResourceManager.GetString("gcbNBhMnYr", resourceCulture);
        }
        
        internal static string kpYA07rZkq() {
            return ResourceManager.GetString("kpYA07rZkq", resourceCulture);
        }
        
        internal static string P5xwC5C58r() {
            return ResourceManager.GetString("P5xwC5C58r", resourceCulture);
        }
        
        internal static string K0tw4oBcCf() {
            return ResourceManager.GetString("K0tw4oBcCf", resourceCulture);
        }
        
        internal static string eFpAm1qx4w() {
            return ResourceManager.GetString("eFpAm1qx4w", resourceCulture);
        }
        
        internal static string fZkAlenX18() {
            return ResourceManager.GetString("fZkAlenX18", resourceCulture);
        }
        
        internal static string OY2wapOlXg() {
            return ResourceManager.GetString("OY2wapOlXg", resourceCulture);
        }
        
        internal static string y2HwGlDUq5() {
            return ResourceManager.GetString("y2HwGlDUq5", resourceCulture);
        }
        
        internal static string xFBAOndLVn() {
            return ResourceManager.GetString("xFBAOndLVn", resourceCulture);
        }
        
        internal static string JoWN3GsTL6() {
            return ResourceManager.GetString("JoWN3GsTL6", resourceCulture);
        }
        
        internal static string q5VNOcQwVg() {
            return ResourceManager.GetString("q5VNOcQwVg", resourceCulture);
        }
        
        internal static string cPTACq3o3k() {
            return ResourceManager.GetString("cPTACq3o3k", resourceCulture);
        }
        
        internal static string DM2ALxT9l1() {
            return ResourceManager.GetString("DM2ALxT9l1", resourceCulture);
        }
        
        internal static string B29AAhNg1j() {
            return ResourceManager.GetString("B29AAhNg1j", resourceCulture);
        }
        
        internal static string U4RAVRU0r3() {
            return ResourceManager.GetString("U4RAVRU0r3", resourceCulture);
        }
        
        internal static string yn6AB2VlAx() {
            return ResourceManager.GetString("yn6AB2VlAx", resourceCulture);
        }
        
        internal static string qVHNrBrBxE() {
            return ResourceManager.GetString("qVHNrBrBxE", resourceCulture);
        }
        
        internal static string YAIArqh01X() {
            return ResourceManager.GetString("YAIArqh01X", resourceCulture);
        }
        
        internal static string WXBAyROkXZ() {
            return ResourceManager.GetString("WXBAyROkXZ", resourceCulture);
        }
        
        internal static string aIrwRjJEJQ() {
            return ResourceManager.GetString("aIrwRjJEJQ", resourceCulture);
        }
        
        internal static string jkiAPslaoF() {
            return ResourceManager.GetString("jkiAPslaoF", resourceCulture);
        }
        
        internal static string LSEAMTamyi() {
            return ResourceManager.GetString("LSEAMTamyi", resourceCulture);
        }
        
        internal static string eJ7NkLAnrM() {
            return ResourceManager.GetString("eJ7NkLAnrM", resourceCulture);
        }
        
        internal static string Xl4wPsqpPw() {
            return ResourceManager.GetString("Xl4wPsqpPw", resourceCulture);
        }
        
        internal static string RghNXhCbao() {
            return ResourceManager.GetString("RghNXhCbao", resourceCulture);
        }
        
        internal static string lbwAdf5C7g() {
            return ResourceManager.GetString("lbwAdf5C7g", resourceCulture);
        }
        
        internal static string M6kAUhtHQ1() {
            return ResourceManager.GetString("M6kAUhtHQ1", resourceCulture);
        }
    }
}
