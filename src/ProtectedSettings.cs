using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

internal class ProtectedSettings {
	private string label;
	private string description;
	private int priority;
	private bool isEnabled;
	private ProtectionLevel protection;
	private bool isLocked;
	private RSACryptoServiceProvider rsaProvider;
	private byte[] keyMaterial;
	private byte[] signatureData;

	public ProtectedSettings() {
		this.priority = StateCodes.ymi(7);
		this.isLocked = StateCodes.ymi(2) != 0;
		this.rsaProvider = CryptoXmlHelper.wqb();
	}

	public virtual void LoadFromXml(string xml) {
		XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, null);
		// A null resolver stops external entities and DTDs from being fetched while parsing.
		reader.XmlResolver = null;
		ReadXmlContent(reader);
		reader.Close();
	}

	public virtual string SerializeToXml(bool includeSensitive) {
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(stringWriter);
		WriteXmlContent(writer, includeSensitive);
		writer.Close();
		string result = stringWriter.ToString();
		stringWriter.Close();
		return result;
	}

	public virtual void ReadXmlContent(XmlReader reader) {
		// Key and signature state is reset before reading so that values absent from the XML are
		// rebuilt rather than kept from a previous load.
		this.rsaProvider = CryptoXmlHelper.wqb();
		this.keyMaterial = null;
		this.signatureData = null;
		reader.ReadStartElement();
		while (reader.IsStartElement()) {
			string name = reader.Name;
			if (name == ResourceStrings.ymc(32298)) {
				this.label = reader.ReadElementString();
			} else if (name == ResourceStrings.ymc(32262)) {
				this.description = reader.ReadElementString();
			} else if (name == ResourceStrings.ymc(32286)) {
				CryptoXmlHelper.wpu(this.rsaProvider, reader, ResourceStrings.ymc(32286));
			} else if (name == ResourceStrings.ymc(32758)) {
				this.keyMaterial = CryptoXmlHelper.wpr(reader, ResourceStrings.ymc(32758));
			} else if (name == ResourceStrings.ymc(32742)) {
				this.signatureData = CryptoXmlHelper.wpr(reader, ResourceStrings.ymc(32742));
			} else if (name == ResourceStrings.ymc(32274)) {
				this.priority = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
			} else if (name == ResourceStrings.ymc(32679)) {
				this.isEnabled = bool.Parse(reader.ReadElementString());
			} else if (name == ResourceStrings.ymc(32659)) {
				this.protection = (ProtectionLevel)Enum.Parse(typeof(ProtectionLevel), reader.ReadElementString());
			} else if (name == ResourceStrings.ymc(32644)) {
				this.isLocked = bool.Parse(reader.ReadElementString());
			} else {
				string format = ResourceStrings.ymc(32566);
				throw new InvalidOperationException(string.Format(format, reader.Name));
			}
		}
		reader.ReadEndElement();
	}

	public virtual void WriteXmlContent(XmlWriter writer, bool includeSensitive) {
		writer.WriteStartElement(ResourceStrings.ymc(30928));
		writer.WriteElementString(ResourceStrings.ymc(30903), Label);
		if (includeSensitive) {
			// Description is written only when includeSensitive is true, yet ReadXmlContent
			// accepts its absence, so a non-sensitive copy reads back with a null description.
			writer.WriteElementString(ResourceStrings.ymc(30891), Description);
		}
		CryptoXmlHelper.wpt(RsaProvider, writer, ResourceStrings.ymc(30875), includeSensitive);
		// Reading KeyMaterial here may trigger SettingsInitializer.won, so serializing can change
		// this object's state.
		writer.WriteElementString(ResourceStrings.ymc(30863), Convert.ToBase64String(KeyMaterial));
		writer.WriteElementString(ResourceStrings.ymc(30847), Priority.ToString(CultureInfo.InvariantCulture));
		writer.WriteElementString(ResourceStrings.ymc(30835), Convert.ToBase64String(SignatureData));

		// Enabled, Protection and IsLocked are written only when they differ from their defaults;
		// a missing element leaves the value set by the constructor or by earlier reads.
		if (IsEnabled) {
			writer.WriteElementString(ResourceStrings.ymc(30816), IsEnabled.ToString(CultureInfo.InvariantCulture));
		}

		if (Protection != default(ProtectionLevel)) {
			writer.WriteElementString(ResourceStrings.ymc(30796), Protection.ToString());
		}

		if (IsLocked) {
			writer.WriteElementString(ResourceStrings.ymc(30785), IsLocked.ToString(CultureInfo.InvariantCulture));
		}

		writer.WriteEndElement();
	}

	public string Label {
		get {
			return this.label;
		}
		set {
			this.label = value;
		}
	}
	
	public string Description {
		get {
			return this.description;
		}
		set {
			if (value != this.description) {
				this.description = value;
				this.rsaProvider = CryptoXmlHelper.wqb();
				// Changing the description discards the RSA key, key material and signature, so
				// the KeyMaterial and SignatureData getters rebuild them through
				// SettingsInitializer.won on next access.
				this.keyMaterial = null;
				this.signatureData = null;
			}
		}
	}
	
	public int Priority {
		get {
			return this.priority;
		}
		set {
			// Values outside the range given by StateCodes.ymi(7) and ymi(8) are rejected; the
			// constructor sets the lower bound as the default.
			if (value < StateCodes.ymi(7) || value > StateCodes.ymi(8)) {
				throw new ArgumentOutOfRangeException(ResourceStrings.ymc(32452), ResourceStrings.ymc(32432));
			}

			if (value != this.priority) {
				// A new priority clears signature and key material but keeps the RSA key; both are
				// rebuilt lazily by the getters.
				this.signatureData = null;
				this.keyMaterial = null;
				this.priority = value;
			}
		}
	}
	
	public ProtectionLevel Protection {
		get {
			return this.protection;
		}
		set {
			this.protection = value;
		}
	}
	
	public bool IsEnabled {
		get {
			return this.isEnabled;
		}
		set {
			this.isEnabled = value;
		}
	}
	
	public bool IsLocked {
		get {
			return this.isLocked;
		}
		set {
			this.isLocked = value;
		}
	}
	
	public int DisplayState {
		get {
			return !this.isLocked ? StateCodes.ymi(9) : StateCodes.ymi(10);
		}
	}

	internal RSACryptoServiceProvider RsaProvider {
		get {
			return this.rsaProvider;
		}
	}
	
	internal byte[] KeyMaterial {
		get {
			// Lazy rebuild: a null field triggers SettingsInitializer.won(this) before the field
			// is returned.
			if (this.keyMaterial == null) {
				SettingsInitializer.won(this);
			}

			return this.keyMaterial;
		}
		set {
			this.keyMaterial = value;
		}
	}
	
	internal byte[] SignatureData {
		get {
			if (this.signatureData == null) {
				SettingsInitializer.won(this);
			}

			return this.signatureData;
		}
		set {
			this.signatureData = value;
		}
	}
}
