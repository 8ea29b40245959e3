/*
 * Describes a Windows platform target as an architecture plus major and minor version, product
 * type and suite mask, each -1 or empty when unknown. The parameterless constructor fills these
 * for the current machine from OperatingSystemInfo and the Egather CPU data. The string
 * constructor instead parses a decorated model such as NTamd64.6.1 through splitDecoration.
 * StringTokenizer feeds that parser a token list in which every part is followed by the separator.
 */
using System;
using Telrevex.XmlPackageProcessor;
using System.Collections;
using Rendavan.Util;
using Rendavan.Egather;
using Rendavan.Gur;
using Rendavan.Environment;
using Telrevex.Util;
using Rendavan.Engine;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using Rendavan.Beans;
using System.Windows.Forms;

namespace Rendavan.GenericPackageInstaller {
	public class SectionModel {
		private const string X86 	= "x86";
		private const string IA64 	= "ia64";
		private const string AMD64 	= "amd64";

		private const string NT 	= "NT";
		private const string X64    = "x64";

		/// <summary>
		/// -1 marks a field the model string left out.
		/// </summary>
		private int majorVersion 	= -1;
		private int minorVersion 	= -1;
		private int productType 	= -1;
		private int suiteMask 		= -1;
		private string model 		= "";
		private string architecture = "";

		/// <summary>
		/// Trim runs before parsing, so surrounding spaces are ignored; a null model throws here.
		/// </summary>
		public SectionModel(string model) {
			this.model = model.Trim();
			splitDecoration();
		}
		public SectionModel () {
			minorVersion = OperatingSystemInfo.OSMinorVersion();
			majorVersion = OperatingSystemInfo.OSMajorVersion();
			suiteMask = OperatingSystemInfo.OSSuiteMask();
			productType = OperatingSystemInfo.OSProductType();

			EgatherParser parser = EgatherManager.Egather;
			if (parser != null) {
				string cpuArchitecture = parser.CPUArchitecture;
				string cpuAddressWidth = parser.CPUAddressWidth;
				if (cpuArchitecture == null || cpuArchitecture == "") {
					throw new Exception("Unknown architecture");
				}
				if (cpuAddressWidth == null || cpuAddressWidth == "") {
					throw new Exception("Unknown cpu address width");
				}
				string architecture = cpuArchitecture.ToLower();
				string addressWidth = cpuAddressWidth.ToLower();
				// The address width decides: 32 gives x86 whatever the CPU family, and 64 gives
				// ia64 for ipf and amd64 otherwise. Any other width throws.
				if (addressWidth.Equals("32")) {
					this.architecture = X86;
				} else if (addressWidth.Equals("64")) {
					if (architecture.Equals("ipf")) {
						this.architecture = IA64;
					} else {
						this.architecture = AMD64;
					}
				} else {
					throw new Exception("Unknown CPU Address Width");
				}

			} else {
				throw new Exception("SectionModel: Rendavan.Egather.EgatherParser parser==null ");
			}
		}

		public string Architecture { get { return architecture; } }
		public int MajorVersion { get { return majorVersion; } }
		public int MinorVersion { get { return minorVersion; } }
		public int ProductType { get { return productType; } }
		public int SuiteMask { get { return suiteMask; } }

		/// <summary>
		/// Product type and suite mask print in hex, so an unset -1 shows as ffffffff.
		/// </summary>
		public string toString() {
			return "Architecture: " +  architecture + ", Major version: " + majorVersion + ", Minor version: " + minorVersion +
				", Product type: " + productType.ToString("x") + ", Suite mask: " + suiteMask.ToString("x");
		}


		/// <summary>
		/// Splits on c and puts the separator after each part, dropping empty parts: "a..b" with
		/// '.' gives a, ., ., b, . in that order. The array is sized at twice the part count, so
		/// unused trailing slots stay null.
		/// </summary>
		public string[] StringTokenizer(string line, char c) {
			char[] tokens = { c };
			string[] elems = line.Split(tokens);
			string[] ret = new String[2*elems.Length];
			int index = 0;
			foreach (string elem in elems) {
				if (elem != "") {
					ret[index++] = elem;
				}
				ret[index++] = c.ToString();
			}
			return ret;
		}

		/// <summary>
		/// Reads the decorations after the NT prefix in order: architecture, then major, minor,
		/// product type and suite mask, each after a dot. A lone dot in a position skips that
		/// field. Parsing stops quietly at the end of the tokens, and the empty catch at the bottom
		/// swallows every exception thrown inside, so a bad model keeps the fields parsed before
		/// the error.
		/// </summary>
		private void splitDecoration() {

			try {
				// Case-insensitive, so "nt" is accepted; a model shorter than two characters
				// throws, and the exception is swallowed.
				if (String.Compare(model.Substring(0,2), NT, true) != 0) {
					throw new Exception("The string does not starts with NT: " + model);
				}
				string decorations = model.Substring(2);
				if (decorations.Equals("")) {
					return;
				}
				string element = "";

				IEnumerator myEnumerator = new ArrayList(StringTokenizer(decorations, '.')).GetEnumerator();
				if (myEnumerator.MoveNext()) {
					element = (string)myEnumerator.Current;

					if (element.Equals(".")) {
						architecture = "";
					} else {
						// Kept in the case given, since only the check is case-insensitive.
						architecture = element;

						if (String.Compare(architecture, X86, true) != 0 &&
							String.Compare(architecture, IA64, true) != 0 &&
							String.Compare(architecture, AMD64, true) != 0) {
							throw new Exception("Invalid architecture value: " + architecture + ", in :" + model);
						}
						if (myEnumerator.MoveNext()) {
							element = (string)myEnumerator.Current;
						} else
							return;
					}
				} else
					return;

				// The token after the architecture is its dot, so this step moves on to the major
				// version. For NTamd64.6.1 the tokens amd64 . 6 . 1 . set architecture amd64,
				// major 6 and minor 1.
				if (myEnumerator.MoveNext()) {
					element = (string)myEnumerator.Current;
				} else
					return;

				if (!element.Equals(".")) {
					try {
						majorVersion = Int32.Parse(element);
						if (myEnumerator.MoveNext()) {
							element = (string)myEnumerator.Current;
						} else
							return;
					} catch (FormatException) {
						throw new Exception("The major version is not a valid number in: " + model);
					}
				}
				if (myEnumerator.MoveNext()) {
					element = (string)myEnumerator.Current;
				} else
					return;

				if (!element.Equals(".")) {
					try {
						minorVersion = Int32.Parse(element);
						if (myEnumerator.MoveNext()) {
							element = (string)myEnumerator.Current;
						} else
							return;
					} catch (FormatException) {
						throw new Exception("The minor version is not a valid number in: " + model);
					}
				}
				if (myEnumerator.MoveNext()) {
					element = (string)myEnumerator.Current;
				} else
					return;

				if (!element.Equals(".")) {
					try {
						// A 0x prefix parses the rest as hex: 0x10 gives 16, while 10 gives ten.
						if (element.ToLower().StartsWith("0x")) {
							productType = Int32.Parse(element.Substring(2),
								System.Globalization.NumberStyles.AllowHexSpecifier);
						} else {
							productType = Int32.Parse(element);
						}
						if (myEnumerator.MoveNext()) {
							element = (string)myEnumerator.Current;
						} else
							return;
					} catch (FormatException) {
						throw new Exception("The product type is not a valid number in: " + model);
					}
				}
				// The suite mask comes last; suiteMask is stored before the check for further
				// tokens, so it keeps its value even when that check throws.
				if (element.Equals(".")) {
					if (myEnumerator.MoveNext()) {
						element = (string)myEnumerator.Current;
						try {
							if (element.ToLower().StartsWith("0x")) {
								suiteMask = Int32.Parse(element.Substring(2),
									System.Globalization.NumberStyles.AllowHexSpecifier);
							} else {
								suiteMask = Int32.Parse(element);
							}

							if (myEnumerator.MoveNext()) {
								throw new Exception("Unknown elements in: " + model);
							}
							return;
						} catch (FormatException) {
							throw new Exception("The suite mask is not a valid number in: " + model);
						}
					} else
						throw new Exception("Exception, missing suite mask in: " + model);
				}

			} catch (Exception) {
			}
		}

	}
}
