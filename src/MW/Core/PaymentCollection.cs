/*
 * Holds a list of Payment objects and carries out their exchange with a payment server. It builds
 * XML requests as strings, sends them through one shared Network object, and parses each reply in
 * a Finish handler that updates the payments in place. Payments go out either as one network
 * request or, when the BySMS flag read from Global.Payments is set, as one encrypted SMS per
 * payment. Each request method attaches its own Finish and Cancel handlers before calling Send;
 * the handlers then detach themselves or replace the Network. All requests share net, the
 * beforeSend/afterSend counters and eHandler, so two requests open at once would attach handlers
 * to the same object. The list, the two flags and each payment's own XML are saved to and loaded
 * from a file in the settings folder.
 */
#region Using directives

using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Security;
using System.Xml;
using System.Windows.Forms;
using OpenNETCF.Phone;
using OpenNETCF.Phone.Sms;
using MW.Core;
using MW.Core.Net;

using MW.Core.Crypt;
using MW.Controls;

#endregion

namespace MW.Core
{
    /// <summary>
    /// Enumerates its Payment items. GetState and Clone build new collections that share the same
    /// Payment objects, so state changes made through those collections also show up here.
    /// </summary>
    public class PaymentCollection : IEnumerable, IStorable, IProtocolable, ICloneable
    {
        #region Members

        /// <summary>
        /// Chooses SMS over network sending. AddPayments reads this flag from Global.Payments
        /// rather than from the instance it is called on; Save, Load and Clone carry it.
        /// </summary>
        private bool bySMS = false;
        /// <summary>
        /// Persisted with BySMS. In this class only Save, Load and Clone touch it.
        /// </summary>
        private bool addToQueue = false;

        /// <summary>
        /// Number of payments offered in the last network send, used in the closing summary.
        /// OnFinishAddPayments and OnCancelAddPayments reset it to zero.
        /// </summary>
        private int beforeSend = 0;
        /// <summary>
        /// Counts payment elements parsed from the send reply. It starts at zero for the next reply
        /// only because the finish and cancel paths reset it.
        /// </summary>
        private int afterSend = 0;

        /// <summary>
        /// Holds Payment references in insertion order. Add does no check, so the same payment or
        /// transaction number can appear twice.
        /// </summary>
        private ArrayList list = new ArrayList();

        /// <summary>
        /// Shared by every request method. The cancel handlers swap in a fresh instance, so a
        /// reference taken before a cancel still points at the old object.
        /// </summary>
        public Network net = new Network();

        /// <summary>
        /// Caller's callback for the report requests. GetDayReport and GetEarningPayments overwrite
        /// it, and it is called only when the reply's ResultCode is 0.
        /// </summary>
        private EventHandler eHandler;

        #endregion Members

        #region Properties

        public bool BySMS
        {
            get
            {
                return bySMS;
            }
            set
            {
                bySMS = value;
            }
        }

        public bool AddToQueue
        {
            get
            {
                return addToQueue;
            }
            set
            {
                addToQueue = value;
            }
        }

        /// <summary>
        /// Returns the net field itself; the handlers use both names for the same object.
        /// </summary>
        public Network Network
        {
            get
            {
                return net;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Returns the index the payment was placed at, which equals the Count before the call.
        /// </summary>
        public int Add(Payment payment)
        {
            return list.Add(payment);
        }

        /// <summary>
        /// Removes the first element that Equals the argument; does nothing when there is none.
        /// </summary>
        public void Remove(Payment payment)
        {
            list.Remove(payment);
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Load calls this before refilling, and GetState calls it on a clone so that the clone
        /// keeps only the flags.
        /// </summary>
        public void Clear()
        {
            list.Clear();
        }

            /// <summary>
            /// Positional access. An int argument binds here rather than to the transaction lookup,
            /// so pass a long to search by TransactionID.
            /// </summary>
            public Payment this[int index]
        {
            get
            {
                return (Payment)list[index];
            }
        }

        /// <summary>
        /// Linear scan that returns the first payment with a matching TransactionID, or null if
        /// none matches. The response handlers use the result directly, so an unknown id throws and
        /// ends in their catch block.
        /// </summary>
        public Payment this[long transactionID]
        {
            get
            {
                foreach (Payment p in this)
                    if (p.TransactionID == transactionID)
                        return p;

                return null;
            }
        }

            /// <summary>
            /// Clones to copy the flags, then clears and refills; the Payment objects are shared,
            /// not copied. Example: with payments in Offline, Processing and Successful,
            /// GetState(Offline) returns only the first, and GetState(Online) returns the second
            /// and third.
            /// </summary>
            public PaymentCollection GetState(PaymentState state)
        {

            PaymentCollection pc = (PaymentCollection)Clone();
            pc.Clear();

            foreach (Payment p in this)
            {
                if (state == p.State)
                    pc.Add(p);
                // For Online, every other payment not in Offline state is added too.
                else if (state == PaymentState.Online && p.State != PaymentState.Offline)
                    pc.Add(p);
            }

            return pc;
        }

            /// <summary>
            /// Hands out the list's own enumerator, so adding or removing payments during a foreach
            /// over this collection makes the enumerator throw.
            /// </summary>
            public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }


        /// <summary>
        /// Sends the given payments. The channel comes from Global.Payments.bySMS, not from this
        /// instance's flag.
        /// </summary>
        public void AddPayments(PaymentCollection pc)
        {
            if (Global.Payments.bySMS)
                AddPaymentsViaSMS(pc);
            else
                AddPaymentsViaInternet(pc);
        }

        /// <summary>
        /// Sends every payment of this collection that is in Offline state.
        /// </summary>
        public void AddPayments()
        {
            if (Global.Payments.bySMS)
                AddPaymentsViaSMS(null);
            else
                AddPaymentsViaInternet(null);
        }

        /// <summary>
        /// Builds one request-type 10 request whose auth block holds one payment element per
        /// payment, then sends it asynchronously; results arrive in OnFinishAddPayments. Returns
        /// without sending when nothing is in the set, or when the user declines the confirmation
        /// shown for more than one payment.
        /// </summary>
        private void AddPaymentsViaInternet(PaymentCollection pc)
        {
            PaymentCollection gs;

            if (pc == null)
                gs = this.GetState(PaymentState.Offline);
            else
                gs = pc;

            // Kept in the field so OnFinishAddPayments can report "sent X of Y" once the reply
            // arrives.
            beforeSend = gs.Count;
            if (beforeSend == 0)
                return;

            DialogResult result;
            // A single payment is sent without asking.
            if (beforeSend > 1)
            {
                result = ScreenManager.ShowMessageBox("Провести " + beforeSend + " платежей?", "",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1);
                if (result == DialogResult.No)
                    return;
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

            // общая секция
            sb.Append("  <request>");
            sb.Append("  <protocol-version>4.00</protocol-version>");

            sb.Append("  <request-type>10</request-type>");

            // Credentials and device details go out with every request; the imei and tpin extras
            // are added only when non-empty.
            sb.Append("  <terminal-id>" + Global.User.Login + "</terminal-id>");
            sb.Append("  <extra name=\"login\">" + Global.User.Login + "</extra>");
            sb.Append("  <extra name=\"password-md5\">" + Global.User.Password + "</extra>");
            sb.Append("  <extra name=\"serial\">" + Global.User.Serial + "</extra>");
            sb.Append("  <extra name=\"client-software\">" + Global.FullVersion + "</extra>");
            if (Global.IMEI != "")
                sb.Append("  <extra name=\"imei\">" + Global.IMEI + "</extra>");
            if (Global.PaySystems.Current.TPin != string.Empty)
                sb.Append("  <extra name=\"tpin\">" + Global.PaySystems.Current.TPin + "</extra>");

            // count tells the server how many payment elements follow.
            sb.Append("  <auth count=\"" + gs.Count + "\" to-amount=\"0\">");

            foreach (Payment p in gs)
            {
                sb.Append("  <payment>");
                // используем <transaction-number> = TransactionID
                sb.Append("        <transaction-number>" + p.TransactionID + "</transaction-number>");

                sb.Append("  <from>");
                // ClientAmount is sent as both the source and the destination amount.
                sb.Append("      <amount>" + p.ClientAmount + "</amount>");
                // The source service is the currently selected pay system.
                sb.Append("      <service-id>" + Global.PaySystems.Current.ID + "</service-id>");
                sb.Append("  </from>");

                sb.Append("  <to>");
                sb.Append("      <amount>" + p.ClientAmount + "</amount>");
                // Provider, masked account, field names and values, and the comment go through
                // SecurityElement.Escape, so characters such as < or & do not break the XML.
                sb.Append("      <service-id>" + SecurityElement.Escape(p.ProviderID) + "</service-id>");
                sb.Append("      <account-number>" + SecurityElement.Escape(p.AccountMasked) + "</account-number>");
                sb.Append("  </to>");

                foreach (FieldItem f in p.Fields)
                {
                    // The account field is skipped because it already went out as account-number;
                    // empty fields are left out.
                    if (f.Value != string.Empty && f.Name != "account")
                        sb.Append(" <extra name=\"" + SecurityElement.Escape(f.Name) + "\">" + SecurityElement.Escape(f.Value) + "</extra>");
                }

                sb.Append("        <extra name=\"comment\">" + SecurityElement.Escape(p.Comment) + "</extra>");
                
                sb.Append("  </payment>");
            }
            sb.Append("  </auth>");

            sb.Append("</request>");

           Network.Request = sb.ToString();

            // Handlers are added on every call; OnFinishAddPayments removes both, and a cancel
            // replaces the Network object.
            net.Finish += new EventHandler(OnFinishAddPayments);
            net.Cancel += new EventHandler(OnCancelAddPayments);

            // Send returns before the reply arrives; everything after it happens in the Finish or
            // Cancel handler.
            net.Send();

        }
        
        /// <summary>
        /// Sends each payment as its own SMS, one after another, and reports the count at the end.
        /// No Network request is made, so the Finish handlers do not run on this path.
        /// </summary>
        private void AddPaymentsViaSMS(PaymentCollection pc)
        {
            PaymentCollection gs;

            if (pc == null)
                gs = this.GetState(PaymentState.Offline);
            else
                gs = pc;

            // This local hides the field of the same name; the rest of this method uses the local.
            int beforeSend = gs.Count;
            this.beforeSend = beforeSend; // это чтобы сообщения об отправке платежей, успешных или нет, происходило после того как отправились все платежи
            // Counts only messages whose SendMessage did not throw.
            int sendComplete = 0;

            if (beforeSend == 0)
                return;

            DialogResult result;
            if (beforeSend > 1)
            {
                result = ScreenManager.ShowMessageBox("Провести " + beforeSend + " платежей по SMS?", "",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1);
                if (result == DialogResult.No)
                    return;
            }

            StringBuilder data;
            Sms sms;

            foreach (Payment p in gs)
            {
                // Only payments with exactly one field fit the SMS format. Others get a notice and
                // are skipped, and their state is left unchanged.
                if (p.Fields.Count != 1)
                {
                    ScreenManager.ShowMessageBox("Платёж \"" + p.AccountMasked + "\" на провайдера \"" + p.Provider.Name + "\" не может быть отправлен по SMS!", "",
                        MessageBoxButtons.OK, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1);
                    continue;
                }

                //MW<Login><Зашифрованный текст>
                //<Зашифрованный текст>=<TransactionID>|<Номер провайдера>|<Сумма платежа>|<Номер абонента>
                data = new StringBuilder();
                data.Append("MW");
                data.Append(Global.User.Login);
                // Unlike the network request, this text carries the full Account rather than the
                // masked one. Only the joined fields are encrypted; the MW prefix and the login
                // stay readable.
                data.Append(Crypt.Crypt.Encrypt(p.TransactionID.ToString() + "|" + p.ProviderID + "|" + p.ClientAmount + "|" + p.Account));
                
                sms = new Sms(SmsMode.Send);

                // Set before sending and set back to Offline if SendMessage throws, so a failed
                // payment is picked up again by the next AddPayments(). Because GetState shares
                // Payment objects, the owning collection sees this change.
                p.State = PaymentState.Processing;

                try
                {
                    sms.SendMessage(new SmsAddress("+70000000000", AddressType.International), data.ToString());

                    sendComplete++;
                }
                catch
                {
                    p.State = PaymentState.Offline;
                }
            }

            // Example: for three payments, where one has two fields and another's send throws, the
            // message reads "sent 1 of 3".
            ScreenManager.ShowMessageBox("Отправлено " + sendComplete + " платежей по SMS из " + beforeSend + "", "",
                        MessageBoxButtons.OK, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1);
                
        }

        /// <summary>
        /// Replacing net drops every handler attached to the old Network. The counters are reset so
        /// that the next send starts from zero.
        /// </summary>
        private void OnCancelAddPayments(object sender, EventArgs e)
        {
            net = new Network();

            beforeSend = 0;
            afterSend = 0;
        }

        /// <summary>
        /// Parses the send reply. Each payment element updates the payment in this collection that
        /// has the same transaction-number, configuration-id is stored on Global.User, and a
        /// message sums up the outcome. If parsing fails, the error is logged and the payments keep
        /// whatever states were set before the failure.
        /// </summary>
        private void OnFinishAddPayments(object sender, EventArgs e)
        {
            // The raw response is logged first, so it is kept even if parsing fails.
            Global.Log(this, new Exception(), Network.Response);
            
            if (Network.ResultCode < 0)
            {
                // On a negative result the handlers are removed; beforeSend and afterSend are not
                // reset on this path, because the finally block below is never reached.
                net.Finish -= new EventHandler(OnFinishAddPayments);
                net.Cancel -= new EventHandler(OnCancelAddPayments);
                Global.HandleError(Network.ResultCode);
                return;
            }

            try
            {
                XmlTextReader reader = new XmlTextReader(new StringReader(Network.Response));
                // With no resolver, the reader does not load external resources named in the
                // reply. Dropping whitespace nodes means the Name checks see only elements and
                // text.
                reader.XmlResolver = null;
                reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;

                // Throws if the root element is not response, which sends control to the catch
                // below.
                reader.ReadStartElement("response");

                // Ends up holding the last payment parsed, which is used for the single-payment
                // message.
                long transactionID = 0;

                // The loop stops at the closing response tag, or at the end of the input (an
                // empty <response/>).
                while (!reader.EOF && !(reader.Name == "response" && reader.NodeType == XmlNodeType.EndElement))
                {
                    if (reader.Name == "payment" && reader.NodeType == XmlNodeType.Element)
                    {
                        // If the status attribute is missing, GetAttribute returns null and Trim
                        // throws, which ends the parse in the catch.
                        string status = reader.GetAttribute("status").Trim();

                        // при возникновении исключения здесь ничего нельзя делать
                        // потому что тогда не будут сохранены данные о платежах
                        long id = long.Parse(reader.GetAttribute("transaction-number"));
                        string result_code = reader.GetAttribute("result-code");
                        string final_status = reader.GetAttribute("final-status");
                        string fatal_error = reader.GetAttribute("fatal-error");

                        // NOTE: для успешного завершения платежа - 
                        // <payments-list count="1" sum="35" response-type="0">
                        // <payment status="32" transaction-number="627453" fatal-error="false" final-status="true" result-code="0">
                        
                        // для отправленного (передат на процессинг) платежа -
                        // <payments-list count="1" sum="13" response-type="0">
                        // <payment status="27" transaction-number="627455" fatal-error="false" final-status="false" result-code="0" />

                        // для неуспешного платежа -
                        // <payments-list count="1" sum="13" response-type="0">
                        // <payment status="32" transaction-number="627459" fatal-error="true" final-status="true" result-code="113">
                        // 	<result-msg>Счет абонента не существует</result-msg>
                        // </payment>

                        // NOTE: если final-status=false то result-code = "0"
                        // NOTE: если final-status=true - то result-code не равен 0

                        if (fatal_error == "false" && final_status == "true")
                        {
                            // The new state comes from ResolveState(status) in every branch,
                            // whatever fatal-error and final-status say.
                            this[id].State = this[id].ResolveState(status);
                        }
                        else if (fatal_error == "false" && final_status == "false")
                        {
                            // цифры здесь не могут быть константными, потому что пришедший код
                            // может отличаться от того, который присылает сервер при обычном проведении платежа
                            // статусы платежей зашиты в ResolveState()
                            this[id].State = this[id].ResolveState(status);
                        }
                        else
                        {
                            this[id].State = this[id].ResolveState(status);
                        }

                        // Stored as text; it is null when the attribute is absent.
                        this[id].ResultCode = result_code;

                        transactionID = id;

                        // Counted per payment element in the reply, not per payment sent.
                        afterSend++;
                    }

                    // сохриняем id конфигурации оборудования
                    if (reader.Name == "configuration-id" && reader.NodeType == XmlNodeType.Element)
                        Global.User.ConfigID = reader.ReadString();

                    // Advances one node per pass. After ReadString the reader sits on the end tag,
                    // and this call steps past it.
                    reader.Read();
                }

                // A code of 0 gives a summary message; any other non-negative code goes to
                // HandleError.
                if (Network.ResultCode == 0)
                {
                    Global.Log("#Q:after send " + afterSend);
                    if (afterSend > 0)
                        Global.Log("#Q:" + this[transactionID].ToString() + transactionID + this[transactionID].State + this[transactionID].StateValue);

                    // Example: one payment in the reply with state Unsuccessful shows "not
                    // processed" followed by its ResultValue. Two of three replied shows "sent 2
                    // of 3", and zero replies also lands in that branch.
                    if (afterSend == 1)
                    {
                        if(this[transactionID].State == PaymentState.Unsuccessful)
                            ScreenManager.ShowMessageBox("Платёж " + this[transactionID].AccountMasked + " не проведён." + this[transactionID].ResultValue, "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        else
                           ScreenManager.ShowMessageBox("Платёж " + this[transactionID].AccountMasked + " отправлен", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    }
                    else
                        ScreenManager.ShowMessageBox("Отправлено " + afterSend + " платежей из " + beforeSend, "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    
                }
                else
                {
                    Global.HandleError(Network.ResultCode);
                }
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "Ошибка при чтении ответа с сервера");
            }
            finally
            {
                // Resets the counters for the success and exception paths.
                beforeSend = 0;
                afterSend = 0;

                // The handlers are removed in finally so a later send on the same Network does not
                // run this method twice.
                net.Finish -= new EventHandler(OnFinishAddPayments);
                net.Cancel -= new EventHandler(OnCancelAddPayments);
            }
        }

        /// <summary>
        /// Asks the server for the current status of every payment still in Processing. It uses the
        /// same request-type 10 as sending, but with a status block of transaction numbers, and the
        /// replies are handled in OnFinishRefreshStatus. The request is sent even when no payment
        /// is in Processing, with count 0.
        /// </summary>
        public void RefreshStatus()
        {
            StringBuilder sb = new StringBuilder();

            // Only payments still in Processing are asked about.
            PaymentCollection p = this.GetState(PaymentState.Processing);

            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

            // общая секция
            sb.Append("  <request>");
            sb.Append("  <protocol-version>4.00</protocol-version>");
            
            sb.Append("  <request-type>10</request-type>");

            sb.Append("  <terminal-id>" + Global.User.Login + "</terminal-id>");
            sb.Append("  <extra name=\"login\">" + Global.User.Login + "</extra>");
            sb.Append("  <extra name=\"password-md5\">" + Global.User.Password + "</extra>");
            sb.Append("  <extra name=\"serial\">" + Global.User.Serial + "</extra>");
            sb.Append("  <extra name=\"client-software\">" + Global.FullVersion + "</extra>");
            if (Global.PaySystems.Current.TPin != string.Empty)
                sb.Append("  <extra name=\"tpin\">" + Global.PaySystems.Current.TPin + "</extra>");
            
            sb.Append("  <status count=\"" + p.Count + "\" to-amount=\"0\">");

            foreach (Payment pay in p)
            {
                sb.Append("  <payment>");
                sb.Append("    <transaction-number>" + pay.TransactionID + "</transaction-number>");
                sb.Append("  </payment>");
            }

            sb.Append("  </status>");

            sb.Append("</request>");
                
            net.Request = sb.ToString();
            // Attached on each call; OnFinishRefreshStatus removes them, or a cancel drops them
            // together with the old Network.
            net.Cancel += new EventHandler(OnCancelRefreshStatus);
            net.Finish += new EventHandler(OnFinishRefreshStatus);

            net.Send();
        }

        /// <summary>
        /// Replacing net discards the handlers attached to the old object.
        /// </summary>
        private void OnCancelRefreshStatus(object sender, EventArgs e)
        {
            net = new Network();
        }

        /// <summary>
        /// Maps each payment element of the reply to a state using its flags and numeric status,
        /// then forces Unsuccessful for any result-code other than "0". A negative ResultCode
        /// detaches the handlers and returns without showing an error.
        /// </summary>
        private void OnFinishRefreshStatus(object sender, EventArgs e)
        {
            if (Network.ResultCode < 0)
            {
                net.Finish -= new EventHandler(OnFinishRefreshStatus);
                net.Cancel -= new EventHandler(OnCancelRefreshStatus);
                return;
            }

            try
            {
                XmlTextReader reader = new XmlTextReader(new StringReader(Network.Response));
                reader.XmlResolver = null;
                reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;

                reader.ReadStartElement("response");

                while (!reader.EOF && !(reader.Name == "response" && reader.NodeType == XmlNodeType.EndElement))
                {
                    if (reader.Name == "payment" && reader.NodeType == XmlNodeType.Element)
                    {
                        // при возникновении исключения здесь ничего нельзя делать
                        // потому что тогда не будут сохранены данные о платежах
                        int status = int.Parse(reader.GetAttribute("status"));
                        long id = long.Parse(reader.GetAttribute("transaction-number"));
                        string result_code = reader.GetAttribute("result-code");
                        string final_status = reader.GetAttribute("final-status");
                        string fatal_error = reader.GetAttribute("fatal-error");

                        string code = string.Empty;

                        // GetAttribute returns null for an absent attribute rather than throwing,
                        // so Code can end up null.
                        try
                        {
                            code = reader.GetAttribute("code");
                        }
                        catch
                        { }

                        this[id].Code = code;

                        //NOTE: платежи в статусах <25 считаються не завершёнными
                       if (status >= 25 && fatal_error == "false" && final_status == "true")
                        {
                            this[id].State = PaymentState.Successful;
                        }
                       else if (status >= 25 && fatal_error == "false" && final_status == "false")
                        {
                            // цифры здесь не могут быть константными, потому что пришедший код
                            // может отличаться от того, который присылает сервер при обычном проведении платежа
                            this[id].State = PaymentState.Processing;
                        }
                        else
                        {
                            this[id].State = PaymentState.Unsuccessful;
                        }

                        // A missing result-code also differs from "0", so that payment ends
                        // Unsuccessful. Status 32 with final true, fatal true and result-code 113
                        // is Unsuccessful by both checks.
                        if (result_code != "0")
                            this[id].State = PaymentState.Unsuccessful;

                        this[id].ResultCode = result_code;
                    }
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "Обновление статусов платежей: ошибка при чтении ответа с сервера");
            }
            finally
            {
                net.Finish -= new EventHandler(OnFinishRefreshStatus);
                net.Cancel -= new EventHandler(OnCancelRefreshStatus);
            }
        }
        /// <summary>
        /// Requests the full report for one day, with date-from and date-to both set to dateFrom,
        /// using protocol 3.00 and request-type 8. The reply's payments are appended to this
        /// collection, and e is called when the request succeeds.
        /// </summary>
        public void GetDayReport(DateTime dateFrom, EventHandler e)
        {
            eHandler = e;

            StringBuilder sb = new StringBuilder();

            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append("  <request>");

            sb.Append("   <protocol-version>3.00</protocol-version>");

            sb.Append("   <request-type>8</request-type>");
            sb.Append("<from>");
            sb.Append("  <service-id>" + Global.PaySystems.Current.ID + "</service-id>");
            sb.Append("  <account-number>0</account-number>");
            sb.Append("</from>");
            sb.Append("<to>");
            sb.Append("  <service-id>0</service-id>");
            sb.Append("  <account-number>0</account-number>");
            sb.Append("</to>");

            sb.Append("  <terminal-id>" + Global.User.Login + "</terminal-id>");
            sb.Append("  <extra name=\"serial\">" + Global.User.Serial + "</extra>");

            sb.Append("  <extra name=\"Full\">1</extra>");

            sb.Append("  <extra name=\"login-id\">" + Global.User.Login + "</extra>");
            sb.Append("  <extra name=\"password-md5\">" + Global.User.Password + "</extra>");
            sb.Append("  <extra name=\"client-software\">" + Global.FullVersion + "</extra>");
            if (Global.PaySystems.Current.TPin != string.Empty)
                sb.Append("  <extra name=\"tpin\">" + Global.PaySystems.Current.TPin + "</extra>");

            sb.Append("  <extra name=\"with_folder\">1</extra>");

            sb.Append("  <extra name=\"terminal\">" + Global.User.Login + "</extra>");

            sb.Append("  <extra name=\"date-from\">" + Utils.DateConvert(dateFrom) + "</extra>");
            sb.Append("  <extra name=\"date-to\">" + Utils.DateConvert(dateFrom) + "</extra>");

            sb.Append("</request>");

            Network.Request = sb.ToString();

            Network.Finish += new EventHandler(OnFinishGetDayReport);
            Network.Cancel += new EventHandler(OnCancelGetDayReport);

            Network.Send();

        }

        private void OnCancelGetDayReport(object sender, EventArgs e)
        {
            net = new Network();
        }

        /// <summary>
        /// Reads result-code into Network.ResultCode, using 330 when the text is not an integer,
        /// and builds a new Payment from each payment element inside payments-list. Payments are
        /// appended with Add and the list is never cleared. Repeated reports on the same instance
        /// therefore pile up, and a transaction number already present is added a second time.
        /// </summary>
        private void OnFinishGetDayReport(object sender, EventArgs e)
        {
            if (Network.ResultCode < 0)
            {
                Global.HandleError(Network.ResultCode);
                net.Finish -= new EventHandler(OnFinishGetDayReport);
                return;
            }

            try
            {
                XmlTextReader reader = new XmlTextReader(new StringReader(Network.Response));
                reader.XmlResolver = null;
                reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;

                while (reader.Read())
                {
                    if (reader.Name == "result-code" && reader.NodeType == XmlNodeType.Element)
                    {
                        try
                        {
                            Network.ResultCode = int.Parse(reader.ReadString());
                        }
                        catch
                        {
                            Network.ResultCode = 330;
                        }
                    }

                    if (reader.Name == "payments-list")
                    {
                        while (reader.Read() && !(reader.Name == "payments-list" && reader.NodeType == XmlNodeType.EndElement))
                        {
                            if (reader.Name == "payment" && reader.NodeType == XmlNodeType.Element)
                            {
                                // читаем информацию о платеже
                                Payment payment = new Payment();

                                // Each inner loop reads until its own closing tag, so the outer
                                // checks never see the children of from, to or payment.
                                while (reader.Read() && !(reader.Name == "payment" && reader.NodeType == XmlNodeType.EndElement))
                                {

                                    if (reader.Name == "status" && reader.NodeType == XmlNodeType.Element)
                                        payment.State = payment.ResolveState(reader.ReadString());
                                    if (reader.Name == "transaction-number" && reader.NodeType == XmlNodeType.Element)
                                        payment.TransactionID = long.Parse(reader.ReadString());


                                    if (reader.Name == "txn-date" && reader.NodeType == XmlNodeType.Element)
                                    {
                                        try
                                        {
                                            payment.PayDate = DateTime.Parse(reader.ReadString());
                                        }
                                        catch
                                        {
                                            // A date that fails to parse becomes DateTime.MinValue
                                            // instead of failing the whole report.
                                            payment.PayDate = DateTime.MinValue;
                                        }
                                    }

                                    if (reader.Name == "from" && reader.NodeType == XmlNodeType.Element)
                                    {
                                        while (reader.Read() && !(reader.Name == "from" && reader.NodeType == XmlNodeType.EndElement))
                                        {
                                            // Inside from only amount is read, into Amount; inside
                                            // to, amount goes into ClientAmount.
                                            if (reader.Name == "amount" && reader.NodeType == XmlNodeType.Element)
                                                payment.Amount = Money.Parse(reader.ReadString());
                                        }
                                    }

                                    if (reader.Name == "to" && reader.NodeType == XmlNodeType.Element)
                                    {
                                        while (reader.Read() && !(reader.Name == "to" && reader.NodeType == XmlNodeType.EndElement))
                                        {
                                            if (reader.Name == "service-id" && reader.NodeType == XmlNodeType.Element)
                                            {
                                                payment.ProviderID = reader.ReadString();
                                            }
                                            if (reader.Name == "amount" && reader.NodeType == XmlNodeType.Element)
                                                payment.ClientAmount = Money.Parse(reader.ReadString());
                                            if (reader.Name == "account-number" && reader.NodeType == XmlNodeType.Element)
                                            {
                                                payment.AccountMasked = reader.ReadString();
                                            }
                                        }
                                    }
                                }

                                // Added even when some elements were missing; those properties
                                // keep the Payment defaults.
                                Add(payment);
                            }
                        }
                    }
                }

                // The callback gets this collection as sender, along with the Finish event's
                // arguments.
                if (Network.ResultCode == 0)
                {
                    if (eHandler != null)
                        eHandler(this, e);
                }
                else
                {
                    Global.HandleError(Network.ResultCode);
                }
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "Дневной отчёт: ошибка при чтении ответа с сервера");
            }
            finally
            {
                net.Finish -= new EventHandler(OnFinishGetDayReport);
            }
        }


        /// <summary>
        /// Requests request-type 31 for one day, with date-from and date-to both set to dateFrom.
        /// Unlike the other requests, it sends no tpin extra.
        /// </summary>
        public void GetEarningPayments(DateTime dateFrom, EventHandler handler)
        {
            eHandler = handler;

            StringBuilder sb = new StringBuilder();

            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append("<request>");

            sb.Append("<protocol-version>4.00</protocol-version>");

            sb.Append("<request-type>31</request-type>");

            sb.Append("<terminal-id>" + Global.User.Login + "</terminal-id>");
            sb.Append("<extra name=\"serial\">" + Global.User.Serial + "</extra>");

            sb.Append("<extra name=\"login-id\">" + Global.User.Login + "</extra>");
            sb.Append("<extra name=\"password-md5\">" + Global.User.Password + "</extra>");
            sb.Append("<extra name=\"client-software\">" + Global.FullVersion + "</extra>");

            sb.Append("<extra name=\"terminal\">" + Global.User.Login + "</extra>");

            sb.Append("<extra name=\"date-from\">" + Utils.DateConvert(dateFrom) + "</extra>");
            sb.Append("<extra name=\"date-to\">" + Utils.DateConvert(dateFrom) + "</extra>");

            sb.Append("</request>");

            Network.Request = sb.ToString();

            Network.Finish += new EventHandler(OnFinishGetEarnPayments);
            Network.Cancel += new EventHandler(OnCancelGetEarnPayments);

            Network.Send();
        }

        private void OnCancelGetEarnPayments(object sender, EventArgs e)
        {
            net = new Network();
        }

        /// <summary>
        /// On a negative result the Network is replaced rather than detaching the handler.
        /// Otherwise every node read directly inside payments-list is taken as the start of a
        /// payment, and the inner loop reads up to the next closing payment tag.
        /// </summary>
        private void OnFinishGetEarnPayments(object sender, EventArgs e)
        {
            if (Network.ResultCode < 0)
            {
                Global.HandleError(Network.ResultCode);
                net = new Network();
                return;
            }

            try
            {
                XmlTextReader reader = new XmlTextReader(new StringReader(Network.Response));
                reader.XmlResolver = null;
                reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;

                while (reader.Read())
                {
                    if (reader.Name == "payments-list")
                    {
                        while (reader.Read() && !(reader.Name == "payments-list" && reader.NodeType == XmlNodeType.EndElement))
                        {
                            // читаем информацию о платеже
                            Payment payment = new Payment();

                            // Elements with other names are read past without effect.
                            while (reader.Read() && !(reader.Name == "payment" && reader.NodeType == XmlNodeType.EndElement))
                            {

                                if (reader.Name == "status-id" && reader.NodeType == XmlNodeType.Element)
                                    payment.State = payment.ResolveState(reader.ReadString());

                                if (reader.Name == "transaction-number" && reader.NodeType == XmlNodeType.Element)
                                    payment.TransactionID = long.Parse(reader.ReadString());

                                if (reader.Name == "txn-date" && reader.NodeType == XmlNodeType.Element)
                                {
                                    try
                                    {
                                        payment.PayDate = DateTime.Parse(reader.ReadString());
                                    }
                                    catch
                                    {
                                        payment.PayDate = DateTime.MinValue;
                                    }
                                }

                                if (reader.Name == "from-agt" && reader.NodeType == XmlNodeType.Element)
                                {
                                    // For from-agt, ProviderID is set to the fixed string 99 and
                                    // the account, both plain and masked, is the from-agt text.
                                    Provider prov = new Provider();
                                    prov.ID = "99";

                                    payment.ProviderID = prov.ID;
                                    payment.Account = reader.ReadString();
                                    payment.AccountMasked = payment.Account;
                                }

                                if (reader.Name == "to-amount" && reader.NodeType == XmlNodeType.Element)
                                        payment.Amount = Money.Parse(reader.ReadString());

                                if (reader.Name == "status-msg" && reader.NodeType == XmlNodeType.Element)
                                        payment.StateValue = reader.ReadString();

                                if (reader.Name == "result-msg" && reader.NodeType == XmlNodeType.Element)
                                    payment.ResultValue = reader.ReadString();

                                if (reader.Name == "comment" && reader.NodeType == XmlNodeType.Element)
                                    payment.Comment = reader.ReadString();
                            }

                            // Appended without clearing, as in the day report.
                            Add(payment);
                        }
                    }
                }

                if (Network.ResultCode == 0)
                {
                    if (eHandler != null)
                        eHandler(this, e);
                }
                else
                {
                    Global.HandleError(Network.ResultCode);
                }
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "Поступления: ошибка при чтении ответа с сервера");
            }
            finally
            {
                net.Finish -= new EventHandler(OnFinishGetEarnPayments);
            }
        }
        #endregion Public methods

        #region IStorable Members

        /// <summary>
        /// Save and Load both use this path inside Global.SettingsPath.
        /// </summary>
        public string StoreFileName
        {
            get
            {
                return Global.SettingsPath + "\\pay.dat";
            }
        }

        /// <summary>
        /// Overwrites the file with a Settings root holding BySMS, AddToQueue and a Payments
        /// element, inside which each payment writes itself with ToXml. Any exception is logged,
        /// not rethrown, and the writer is closed in finally so the file handle is released.
        /// </summary>
        public void Save()
        {
            XmlTextWriter cfg = null;
            try
            {
                cfg = new XmlTextWriter(StoreFileName, System.Text.Encoding.UTF8);
                cfg.Formatting = Formatting.Indented;
                cfg.Indentation = 4;

                cfg.WriteStartElement("Settings");

                cfg.WriteStartElement("BySMS");
                cfg.WriteString(BySMS.ToString());
                cfg.WriteEndElement();

                cfg.WriteStartElement("AddToQueue");
                cfg.WriteString(AddToQueue.ToString());
                cfg.WriteEndElement();

                cfg.WriteStartElement("Payments");
                foreach (Payment p in this)
                {
                    p.ToXml(cfg);
                }
                cfg.WriteEndElement();

                cfg.Flush();

            }
            catch
            {
                Global.Log("Ошибка при сохранении списка платежей");
            }
            finally
            {
                if (cfg != null)
                    cfg.Close();
            }
        }

        /// <summary>
        /// Does nothing when the file is missing, leaving the current list as it is. Otherwise it
        /// clears the list first and then walks every node. BySMS and AddToQueue fall back to false
        /// when their text is not a boolean. If reading fails part way, the payments loaded so far
        /// stay in the list.
        /// </summary>
        public void Load()
        {
            if (!File.Exists(StoreFileName))
                return;

            XmlTextReader cfg = null;
            Clear();
            try
            {
                cfg = new XmlTextReader(StoreFileName);
                cfg.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
                cfg.Normalization = true;

                while (cfg.Read())
                {
                    if (cfg.Name == "BySMS" && cfg.NodeType == XmlNodeType.Element)
                    {
                        try
                        {
                            BySMS = bool.Parse(cfg.ReadString());
                        }
                        catch
                        {
                            BySMS = false;
                        }
                    }

                    if (cfg.Name == "AddToQueue" && cfg.NodeType == XmlNodeType.Element)
                    {
                        try
                        {
                            AddToQueue = bool.Parse(cfg.ReadString());
                        }
                        catch
                        {
                            AddToQueue = false;
                        }
                    }

                    // Payment.FromXml reads the payment element, and the loop goes on from
                    // wherever it leaves the reader.
                    if (cfg.Name == "payment" && cfg.NodeType == XmlNodeType.Element)
                    {
                        Payment p = new Payment();
                        p.FromXml(cfg);
                        Add(p);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "Ошибка при загрузке списка платежей");
            }
            finally
            {
                if(cfg != null)
                    cfg.Close();
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Shallow copy: a new collection with the same flags and the same Payment objects. Its
        /// field initializer gives it its own Network, so its requests and handlers do not touch
        /// this instance's net.
        /// </summary>
        public object Clone()
        {
            PaymentCollection pc = new PaymentCollection();
            pc.AddToQueue = this.AddToQueue;
            pc.BySMS = this.BySMS;

            foreach (Payment p in this)
            {
                pc.Add(p);
            }
            return pc;
        }
        #endregion
    }
}
