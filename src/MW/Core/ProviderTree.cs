/*
 * Keeps the tree of providers and provider groups for the current user, fetched from the server or
 * read back from a local file. GetProviders builds a request XML, Send hands it to a Network
 * object and, on Finish, Parse checks result-code, walks the response with Populate, attaches
 * field groups with PopulateFields and saves the raw response. Load replays the saved file through
 * the same Populate and PopulateFields steps. Providers are kept flat in ProviderTreeCollection,
 * and the tree shape is carried by each provider's parentid. A clone taken before each request
 * lets OnCancel put the previous list back.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using MW.Core.Net;
using System.Xml;
using System.IO;

namespace MW.Core
{
	/// <summary>
    /// Класс, представляющий список провайдеров
	/// </summary>
	public class ProviderTree : IStorable 
	{
		/// <summary>
		/// Holds the last parsed response or loaded file; Parse and Load each replace it with a new
		/// document before reading.
		/// </summary>
		private XmlDocument doc;
        private ProviderTreeCollection providers;

		/// <summary>
		/// Field groups read from prvfgrp elements, looked up by a provider's fieldGroup value.
		/// </summary>
		private FieldGroupCollection fieldCollection;

		private Network net;

		/// <summary>
		/// Raw XML from the last finished request; Save writes exactly this text, so it stays null
		/// until a response arrives and Save writes nothing before that.
		/// </summary>
		private string response;
        private string request;

        /// <summary>
        /// Copy of the provider list taken in Send and restored by OnCancel.
        /// </summary>
        ProviderTree.ProviderTreeCollection backupCollection;

		public ProviderTree()
		{
			providers = new ProviderTreeCollection();
            // The owner must be set before any Add, because Add looks up field groups through it.
            providers.Owner = this;
            fieldCollection = new FieldGroupCollection();
			doc = new XmlDocument();
		}

		public ProviderTreeCollection Providers
		{
			get
			{
				return providers;
			}
		}

        public FieldGroupCollection FieldsCollection
        {
            get
            {
                return fieldCollection;
            }
        }

		/// <summary>
		/// Asks the user to load the list when it is empty; on Yes it starts GetProviders and
		/// returns true without checking the outcome, and on No it returns false.
		/// </summary>
		public bool ProvidersLoaded()
		{
            if (Providers.Count == 0)
			{
                DialogResult res = MW.Controls.ScreenManager.ShowMessageBox("Список провайдеров не загружен. Загрузить сейчас?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (res == DialogResult.Yes)
				{
					GetProviders();
					return true;
				}
				return false;
			}
			return true;
		}

        /// <summary>
        /// Returns a new collection of the direct children of a group, matched on parentid;
        /// top-level entries have parentid "0". Because Add sets treeColl, each returned provider's
        /// treeColl then points at this new collection.
        /// </summary>
        public ProviderTreeCollection SelectParent(string id)
        {
            ProviderTreeCollection pc = new ProviderTreeCollection();
            pc.Owner = this;
            foreach (Provider p in this.Providers)
				if (p.parentid == id)
                    pc.Add(p);

            return pc;
        }

		public void GetProviders()
		{
		    // The request text must be built first, because Send reads it from the request field.
		    CreateXml();
            Send();
		}

		private void CreateXml()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("  <request>");

			sb.Append("  <protocol-version>4.00</protocol-version>");
			sb.Append("  <request-type>17</request-type>");
			sb.Append("  <terminal-id>" + Global.User.Login + "</terminal-id>");
			sb.Append("  <extra name=\"login-id\">" + Global.User.Login + "</extra>");

			sb.Append("  <extra name=\"password-md5\">" + Global.User.Password + "</extra>");

			sb.Append("  <extra name=\"serial\">" + Global.User.Serial + "</extra>");
			sb.Append("  <extra name=\"client-software\">" + Global.FullVersion + "</extra>");
			sb.Append("  <extra name=\"Full\">1</extra>");
			sb.Append("  <extra name=\"with_folder\">1</extra>");
            sb.Append("  </request>");

			request = sb.ToString();
		}

		private void Send()
		{
            // The clone holds the same Provider objects, not copies, and its Add also repoints
            // each provider's treeColl to the clone.
            backupCollection = (ProviderTreeCollection)this.providers.Clone();
			
            // A new Network is created for each request, so the handlers below are attached to
            // this instance only.
            net = new Network();
            
			net.Request = request;
			
			net.Finish += new EventHandler(OnFinish);
            net.Cancel += new EventHandler(OnCancel);
			
			net.Send();
		}

		/// <summary>
		/// Runs when the request finishes: copies the response out of net before parsing it, then
		/// detaches itself.
		/// </summary>
		void OnFinish(object sender, EventArgs e)
		{
			response = net.Response;
			Parse();
			net.Finish -= new EventHandler(OnFinish);
		}

        /// <summary>
        /// Puts back the list captured in Send, so a cancelled request leaves the earlier providers
        /// in place.
        /// </summary>
        void OnCancel(object sender, EventArgs e)
        {
            if (backupCollection != null)
                providers = backupCollection;
            
            net.Cancel -= new EventHandler(OnCancel);
        }

		/// <summary>
		/// Rebuilds the list from response in three stages, each stopping early on failure: XML
		/// load, result-code check, then population and saving. The list is cleared first, so a
		/// malformed response or a non-zero result code leaves it empty, and Save runs only after
		/// every node was read without an exception.
		/// </summary>
		private void Parse()
		{
			string error = "Ошибка при построении списка провайдеров";

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				
                Providers.Clear();
                doc = new XmlDocument();

                try
                {
                    doc.LoadXml(response);
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;

                    Global.Log(this, ex, "#Q: " + error + "\r\n" + "Файл имеет неверный формат");
                    return;
                }
                
                try
                {
                    // A missing result-code element makes Item(0) null, so the access throws and
                    // the catch below logs it.
                    net.ResultCode = Int32.Parse(doc.GetElementsByTagName("result-code").Item(0).InnerText);

                    if (net.ResultCode != 0)
                    {
                        Cursor.Current = Cursors.Default;

                        Global.HandleError(net.ResultCode);

                        return;
                    }
                    else
                    {
                        // The success message is shown before the nodes are read, so a later
                        // failure in Populate still follows it.
                        MW.Controls.ScreenManager.ShowMessageBox("Провайдеры загружены", "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    }
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;

                    Global.Log(this, ex, "#Q: " + error);
                    return;
                }
 
				// Only direct children of the root are passed in; Populate recurses into nested
				// groups itself.
				foreach(XmlNode node in doc.DocumentElement)
					Populate(node);

				PopulateFields(doc);

                Save();
			}
			catch(Exception ex)
			{
				Global.Log(this, ex, error);
			}
            finally
            {
                Cursor.Current = Cursors.Default;
            }
		}

		/// <summary>
		/// Adds a provider for each prv, prvgrp or prvpin element and then recurses into its
		/// children, so nested groups and their providers end up in one flat list in document
		/// order. Other element names, and everything under them, are skipped. A missing required
		/// attribute throws, leaving the providers added so far in the list.
		/// </summary>
		private void Populate(XmlNode node)
		{
			if (node.Name == "prv" || node.Name == "prvgrp" || node.Name == "prvpin")
			{
                Provider provider = new Provider();

				// Groups read the id, name and pos attributes, while providers read pid, pn, pos
				// and com.
				if (node.Name == "prvgrp")
				{
                    provider.isDir = true;

					provider.ID = node.Attributes.GetNamedItem("id").Value;
					provider.Name = node.Attributes.GetNamedItem("name").Value;
					provider.Pos = node.Attributes.GetNamedItem("pos").Value;

					// parentid comes from the enclosing element's id; elements directly under the
					// root, which has no id, get "0".
					if (node.ParentNode.Attributes.GetNamedItem("id") != null)
						provider.parentid = node.ParentNode.Attributes.GetNamedItem("id").Value;
					else
						provider.parentid = "0";
				}

                if (node.Name == "prv" || node.Name == "prvpin")
				{
					provider.ID = node.Attributes.GetNamedItem("pid").Value;
					provider.Name = node.Attributes.GetNamedItem("pn").Value;
					provider.Pos = node.Attributes.GetNamedItem("pos").Value;
					provider.Comment = node.Attributes.GetNamedItem("com").Value;
					
					provider.isDir = false;

					if (node.ParentNode.Attributes.GetNamedItem("id") != null)
						provider.parentid = node.ParentNode.Attributes.GetNamedItem("id").Value;
					else
						provider.parentid = "0";

					if (node.Attributes.GetNamedItem("c") != null)
					{
                        // Parsing with a fixed "." decimal separator keeps the commission
                        // independent of the device culture: "1.5" gives 1.5 in any locale.
                        System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();

                        // задаем сепаратор между целой и дробной частью 
                        nfi.NumberDecimalDigits = 2;
                        nfi.NumberDecimalSeparator = ".";
                        nfi.NumberGroupSeparator = "";
                        int[] groups = new int[1];
                        nfi.PercentGroupSizes = groups;

                        string s = node.Attributes.GetNamedItem("c").Value;
                        provider.Cms = Double.Parse(s, nfi);
                    }
					else
						provider.Cms = 0.0;

					// fgrp names the field group, which is resolved against FieldsCollection; sum
					// is stored as text.
					for(int i = 0; i < node.ChildNodes.Count; i++)
					{
						if (node.ChildNodes.Item(i).Name == "fgrp")
							provider.fieldGroup = node.ChildNodes.Item(i).InnerText;

						if (node.ChildNodes.Item(i).Name == "sum")
							provider.Sum = node.ChildNodes.Item(i).InnerText;
					}
				}

				// Add runs before PopulateFields has read this document's groups, so the fields it
				// sets here are replaced later by PopulateFields.
				Providers.Add(provider);

				// Children such as fgrp and sum are passed in too, but they match none of the
				// names and add nothing.
				for (int i = 0; i < node.ChildNodes.Count; i++)
					Populate(node.ChildNodes[i]);
			}
		}
		
		/// <summary>
		/// Builds a FieldItemGroup from every prvfgrp element anywhere in the document, keeping
		/// only fields that have a title and a name, then points each provider at the group named
		/// by its fieldGroup.
		/// </summary>
		private void PopulateFields(XmlDocument doc)
		{

			for(int i = 0; i < doc.GetElementsByTagName("prvfgrp").Count; i++)
			{
				XmlNode node = doc.GetElementsByTagName("prvfgrp").Item(i);
				
				FieldItemGroup field = new FieldItemGroup();
				
				field.ID = node.Attributes.GetNamedItem("id").Value;

				for (int j = 0; j < node.ChildNodes.Count; j++)
				{
					if (node.ChildNodes[j].Name == "field")
					{
						FieldItem fi = new FieldItem();
						
						fi.Name	 = node.ChildNodes[j].Attributes.GetNamedItem("fn").Value;
						fi.Mask	 = node.ChildNodes[j].Attributes.GetNamedItem("fm").Value;
						fi.Length = node.ChildNodes[j].Attributes.GetNamedItem("fl").Value;
						fi.Title = node.ChildNodes[j].Attributes.GetNamedItem("ft").Value;
						
						// A field with an empty title or name is skipped; the rest of its group and
						// the later groups are read.
						if (fi.Title == null || fi.Title == "") continue;
						if (fi.Name == null || fi.Name == "") continue;
						// An empty mask becomes the pattern \w* and an empty or "0" length becomes
						// "255", so fl="0" is stored as "255".
						if (fi.Mask == null || fi.Mask == "")
							fi.Mask = "\\w*";
						if (fi.Length == null || fi.Length == "" || fi.Length == "0")
							fi.Length = "255";

						field.Add(fi);
					}
				}
				FieldsCollection.Add(field);
			}

			// Needed because Populate ran first and looked up groups before these were added.
			foreach (Provider p in Providers)
			{
				p.fields = FieldsCollection[p.fieldGroup];
			}
		}

		#region IStorable members

		/// <summary>
		/// The file is prv.dat inside Global.SettingsPath.
		/// </summary>
		public string StoreFileName
		{
			get
			{
                return Global.SettingsPath + @"\prv.dat";
			}
		}

		/// <summary>
		/// Writes the raw server response rather than the parsed list, so Load can rebuild
		/// everything through the same parsing code; errors are logged and the writer is closed in
		/// finally.
		/// </summary>
		public void Save()
		{
            StreamWriter sw = null;
            try
            {
                if (this.response != null)
                {
                    sw = new StreamWriter(StoreFileName);
                    sw.Write(this.response);
                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "Ошибка при сохранении списка провайдеров");
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
		}
		
		/// <summary>
		/// Rebuilds the list from the saved response without contacting the server. A missing or
		/// zero-length file leaves the current list untouched, and unlike Parse there is no
		/// result-code check or message.
		/// </summary>
		public void Load()
		{
            if (!File.Exists(StoreFileName))
                return;

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                FileInfo fi = new FileInfo(StoreFileName);
                if (fi.Length == 0)
                    return;

                if (this.Providers != null)
                    this.Providers.Clear();
                
                doc = new XmlDocument();
                doc.Load(StoreFileName);
				foreach(XmlNode node in doc.DocumentElement)
					Populate(node);
				PopulateFields(doc);
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "Ошибка при загрузке списка провайдеров");
            }
            finally
            {
                Cursor.Current = Cursors.Default;

            }
		}

		#endregion

        #region Inner types

        /// <summary>
        /// Flat list of providers that records itself as each added provider's treeColl; Owner must
        /// be set before Add, since Add reads the owner's field groups.
        /// </summary>
        public class ProviderTreeCollection : IEnumerable, ICloneable
        {
            private ArrayList list = new ArrayList();
			
            ProviderTree owner;

            public void Add(Provider provider)
			{
                provider.treeColl = this;
                // Looks up the field group at insertion time; with no owner set, this line throws
                // NullReferenceException.
                provider.fields = this.owner.FieldsCollection[provider.fieldGroup];
				list.Add(provider);
			}

			public ProviderTree Owner
			{
				get
				{
					return owner;
				}
				set
				{
					owner = value;
				}
			}

            public void Remove(Provider provider)
            {
                list.Remove(provider);
            }

            public void Clear()
            {
                list.Clear();
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                return list.GetEnumerator();
            }

            public Provider this[int index]
            {
                get
                {
                    return (Provider)list[index];
                }
                set
                {
                    list[index] = value;
                }
            }

            /// <summary>
            /// Linear scan that returns the first provider with a matching ID, or null when none
            /// matches.
            /// </summary>
            public Provider this[string id]
            {
                get
                {
                    foreach (Provider prov in this)
                    {
                        if (prov.ID == id)
                            return prov;
                    }

                    return null;
                }
            }

            public int Count
            {
                get
                {
                    return list.Count;
                }
            }

            #region ICloneable Members

            /// <summary>
            /// Shallow copy sharing the same Provider objects; because it goes through Add, every
            /// provider's treeColl and fields are reset to the clone and the current field groups.
            /// </summary>
            public object Clone()
            {
                ProviderTreeCollection c = new ProviderTreeCollection();
                c.Owner = this.Owner;

                foreach (Provider p in this)
                {
                    c.Add(p);
                }

                return c;
            }

            #endregion
        }
        #endregion
    }
}
