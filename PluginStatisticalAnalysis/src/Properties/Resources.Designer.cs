namespace PluginStatisticalAnalysis.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc. The strings come
    ///   from Resources.resx; the two images are PNG files embedded beside it.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PluginStatisticalAnalysis.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static global::System.Drawing.Bitmap emptysymbol {
            get {
                return GetBitmap("emptysymbol");
            }
        }
        
        internal static global::System.Drawing.Bitmap function {
            get {
                return GetBitmap("function");
            }
        }
        
        private static global::System.Drawing.Bitmap GetBitmap(string name) {
            return new global::System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PluginStatisticalAnalysis.Properties." + name + ".png"));
        }

        internal static string ERROR_Erro {
            get {
                return ResourceManager.GetString("ERROR_Erro", resourceCulture);
            }
        }
        
        internal static string ERROR_ErroNomeInvalidoComecarLetra {
            get {
                return ResourceManager.GetString("ERROR_ErroNomeInvalidoComecarLetra", resourceCulture);
            }
        }
        
        internal static string ERROR_InvalidNumber {
            get {
                return ResourceManager.GetString("ERROR_InvalidNumber", resourceCulture);
            }
        }
        
        internal static string EXCEPTION_InvalidExpression {
            get {
                return ResourceManager.GetString("EXCEPTION_InvalidExpression", resourceCulture);
            }
        }
        
        internal static string EXCEPTION_InvalidResult {
            get {
                return ResourceManager.GetString("EXCEPTION_InvalidResult", resourceCulture);
            }
        }
        
        internal static string EXCEPTION_MaximumSymbolsAttained {
            get {
                return ResourceManager.GetString("EXCEPTION_MaximumSymbolsAttained", resourceCulture);
            }
        }
        
        internal static string EXCEPTION_NoOperands {
            get {
                return ResourceManager.GetString("EXCEPTION_NoOperands", resourceCulture);
            }
        }
        
        internal static string EXCEPTION_TooManyOperands {
            get {
                return ResourceManager.GetString("EXCEPTION_TooManyOperands", resourceCulture);
            }
        }
        
        internal static string EXCEPTION_UnbalancedParentheses {
            get {
                return ResourceManager.GetString("EXCEPTION_UnbalancedParentheses", resourceCulture);
            }
        }
        
        internal static string LABEL_AndOp {
            get {
                return ResourceManager.GetString("LABEL_AndOp", resourceCulture);
            }
        }
        
        internal static string LABEL_Average {
            get {
                return ResourceManager.GetString("LABEL_Average", resourceCulture);
            }
        }
        
        internal static string LABEL_Boolean {
            get {
                return ResourceManager.GetString("LABEL_Boolean", resourceCulture);
            }
        }
        
        internal static string LABEL_Count {
            get {
                return ResourceManager.GetString("LABEL_Count", resourceCulture);
            }
        }
        
        internal static string LABEL_DeleteSymbol {
            get {
                return ResourceManager.GetString("LABEL_DeleteSymbol", resourceCulture);
            }
        }
        
        internal static string LABEL_Evaluate {
            get {
                return ResourceManager.GetString("LABEL_Evaluate", resourceCulture);
            }
        }
        
        internal static string LABEL_Maximum {
            get {
                return ResourceManager.GetString("LABEL_Maximum", resourceCulture);
            }
        }
        
        internal static string LABEL_Median {
            get {
                return ResourceManager.GetString("LABEL_Median", resourceCulture);
            }
        }
        
        internal static string LABEL_MinMaxAvgChart {
            get {
                return ResourceManager.GetString("LABEL_MinMaxAvgChart", resourceCulture);
            }
        }
        
        internal static string LABEL_Minimum {
            get {
                return ResourceManager.GetString("LABEL_Minimum", resourceCulture);
            }
        }
        
        internal static string LABEL_OpenBlob {
            get {
                return ResourceManager.GetString("LABEL_OpenBlob", resourceCulture);
            }
        }
        
        internal static string LABEL_OrOp {
            get {
                return ResourceManager.GetString("LABEL_OrOp", resourceCulture);
            }
        }
        
        internal static string LABEL_Quartile {
            get {
                return ResourceManager.GetString("LABEL_Quartile", resourceCulture);
            }
        }
        
        internal static string LABEL_Scalar {
            get {
                return ResourceManager.GetString("LABEL_Scalar", resourceCulture);
            }
        }
        
        internal static string LABEL_ScalarScalar {
            get {
                return ResourceManager.GetString("LABEL_ScalarScalar", resourceCulture);
            }
        }
        
        internal static string LABEL_ScalarVector {
            get {
                return ResourceManager.GetString("LABEL_ScalarVector", resourceCulture);
            }
        }
        
        internal static string LABEL_StandardDeviationOp {
            get {
                return ResourceManager.GetString("LABEL_StandardDeviationOp", resourceCulture);
            }
        }
        
        internal static string LABEL_Vector {
            get {
                return ResourceManager.GetString("LABEL_Vector", resourceCulture);
            }
        }
        
        internal static string LABEL_VectorScalar {
            get {
                return ResourceManager.GetString("LABEL_VectorScalar", resourceCulture);
            }
        }
        
        internal static string LABEL_VectorVector {
            get {
                return ResourceManager.GetString("LABEL_VectorVector", resourceCulture);
            }
        }
        
        internal static string PLUGIN_StatisticalAnalysis {
            get {
                return ResourceManager.GetString("PLUGIN_StatisticalAnalysis", resourceCulture);
            }
        }
        
        internal static string PLUGIN_StatisticalAnalysisDescription {
            get {
                return ResourceManager.GetString("PLUGIN_StatisticalAnalysisDescription", resourceCulture);
            }
        }
    }
}
