/*
 * Sends one request to the payment server by HTTP POST, trying a list of server URLs in turn with
 * the last successful one first. Send calls Connect once per URL. Connect shows a wait screen,
 * starts DoSendWorker on its own thread and pumps the UI until the worker or OnCancel clears the
 * working flag. The worker optionally encrypts the request, posts it, reads the reply into
 * Response and sets ResultCode. lockflag keeps network I/O apart from cancellation and wait-screen
 * teardown, and Save and Load keep the shared traffic totals, last good URL and auto-update flag
 * in an XML file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.WindowsCE.Forms;
using MW.Core.Crypt;
using MW.Controls;

namespace MW.Core.Net
{
  /// <summary>
  /// Class implements protocol between mobile terminal and the payment server.
  /// Use Send() method to send the request; Finish and Cancel events
  /// report the outcome, ResultCode holds the result.
  /// </summary>
  public class Network:IStorable
  {
    public const string
      URL0 = "http://app1.paygate.example/term2/xmlutf.jsp",
      URL1 = "http://app1.paygate.example:8080/term2/xmlutf.jsp",
      URL2 = "http://www.paygate.example/term2/xmlutf.jsp",
      URL3 = "http://www.paymirror.example/term2/xmlutf.jsp";

    /// <summary>
    /// Order in which Send tries the URLs; Send reorders it in place, and the order carries over
    /// between calls on the same instance.
    /// </summary>
    private ArrayList urlList;

    /// <summary>
    /// Totals shared by all instances; Save and Load persist them and ClearCounters resets them.
    /// </summary>
    public static int OverallSendedBytes=0;
    public static int OverallReceivedBytes=0;
    /// <summary>
    /// Shared by all instances, so a success on one instance moves that URL to the front for the
    /// next Send on any of them.
    /// </summary>
    public static string recentSuccessUrl="";
    public static bool autoUpdate=true;

    byte[] data;
    string request;
    string response;

    mwWaitControl mwWait;
    ArrayList al;

    public event EventHandler PrepareSendRequest;
    public event EventHandler BeginSendRequest;
    public event EventHandler BeginGetResponse;
    public event EventHandler Finish;
    public event EventHandler Cancel;

    public string cururl="";
    private string sendableRequest;
    private HttpWebRequest httpwebRequest=null;
    private HttpWebResponse httpwebResponse=null;
    private Stream requestStream=null;
    private StreamReader responseStream=null;

    private int sendedBytes=0; // num of request bytes sending
    private int receivedBytes=0; // num of response bytes receiving

    private int resultCode = 0;
    private bool autoCrypt = true;
    /// <summary>
    /// Cleared by the worker when it ends or by OnCancel; Connect polls it to know when to stop
    /// pumping the UI.
    /// </summary>
    private bool working=false;
    private bool cancelled=false;
    /// <summary>
    /// The worker holds it during stream writes and reads, and Send and OnCancel hold it while
    /// removing the wait screen, so completion and cancellation do not both tear the screen down.
    /// </summary>
    private object lockflag=new object();


    /// <summary>
    /// Initialize the list of server urls
    /// </summary>
    public Network()
    {
      urlList=new ArrayList();
      urlList.Add(URL0);
      urlList.Add(URL1);
      urlList.Add(URL2);
      urlList.Add(URL3);
    }


    /// <summary>
    /// If during period open connection it touch error or packet lost
    /// Open connection to the next url.
    /// </summary>
    public void Send()
    {
      // Without network access no URL is tried and neither Finish nor Cancel is raised.
      if (!Global.User.HaveAccessToNet) return;

      // Example: if recentSuccessUrl is URL2, the list becomes URL2, URL0, URL1, URL3; a value
      // that is not in the list leaves the order unchanged.
      if (urlList.Contains(recentSuccessUrl))
      {
        urlList.Remove(recentSuccessUrl);
        urlList.Insert(0,recentSuccessUrl);
      }

      for (int i=0; i<urlList.Count; i++)
      {

        cururl=(string)urlList[i];

        Connect(cururl);

        lock (lockflag)
        {
          // a cancel has already destroyed the waiter (OnCancel)
          if (!cancelled) DestroyWaiter();
          // Any result of zero or above counts as success; Finish is raised here and also after
          // the last URL fails, so handlers tell the two apart by ResultCode.
          if (!cancelled && (resultCode>=0))
          {
            Finish(this,EventArgs.Empty);
            recentSuccessUrl=cururl;
            break;
          }
        }
        // если действие было прервано пользователем, не пробуем дальнейму урлу
        if (cancelled) return;

        // Once every URL has failed, the last good URL moves to the end if it was the one just
        // tried, and Finish then reports the failing ResultCode.
        if (i==urlList.Count-1)
        {
          if (cururl==recentSuccessUrl)
          {
            urlList.Remove(recentSuccessUrl); urlList.Add(recentSuccessUrl);
          }

          Finish(this,EventArgs.Empty);
          return;
        }
      }

    }

    /// <summary>
    /// Выполняет запрос одного url-а
    /// </summary>
    private void Connect(string url)
    {
      try
      {
        CreateWaiter();

        cururl=url;
        cancelled=false;
        working=true;
        resultCode = 0;
        
        // The request runs on its own thread while this loop keeps the UI responsive, so the wait
        // screen's cancel button can reach OnCancel; the loop checks the flag every 100 ms.
        Thread senderThread=new Thread(new ThreadStart(DoSendWorker));
        senderThread.Start();
        while(working)
        {
          Thread.Sleep(100);
          Application.DoEvents();
        }
      }
      catch (Exception e)
      {
        // Failures outside the worker, such as building the wait screen, mark the attempt as
        // failed so Send goes on to the next URL.
        resultCode = -1;
        Global.Log(this,e,"Ошибка обмена данными с сервером");
      }
      finally
      {
        working=false;
        CloseConnections();
      }
    }



    /// <summary>
    /// Thread method For requeset to server and receiving response
    /// Volatile for cancel.
    /// </summary>
    private void DoSendWorker()
    {
      try
      {
        if (PrepareSendRequest!=null) PrepareSendRequest(this,EventArgs.Empty);

        UTF8Encoding encoding=new UTF8Encoding();
        if (autoCrypt)
        {
          try
          {
            // The body is the prefix, the user login and a newline, followed by the encrypted
            // request; an encryption failure ends the attempt with -1, and the finally block still
            // clears working.
            sendableRequest="Phone"+Global.User.Login+"\n"+Crypt.Crypt.Encrypt(request);

          }
          catch(Exception e)
          {
            Global.Log(this,e,"#Q:Ошибка шифрования строки");
            resultCode = -1;
            return;
          }
        }
        else
        {
          sendableRequest=request;
        }

        data = encoding.GetBytes(sendableRequest);

        httpwebRequest=(HttpWebRequest)WebRequest.Create(cururl);
        httpwebRequest.Method = "POST";
        httpwebRequest.ContentType = "application/x-www-form-urlencoded";
        // ContentLength is the UTF-8 byte count, not the character count; the timeout is 30
        // seconds.
        httpwebRequest.ContentLength = data.Length;
        httpwebRequest.Timeout = 30000;

        if (BeginSendRequest!=null) BeginSendRequest(this,EventArgs.Empty);

        lock(lockflag)
        {
          sendedBytes=data.Length;
          requestStream = httpwebRequest.GetRequestStream();
          requestStream.Write(data,0,data.Length);
          requestStream.Close();
        }

        OverallSendedBytes+=sendedBytes;

        if (BeginGetResponse!=null) BeginGetResponse(this,EventArgs.Empty);
        lock(lockflag)
        {
          httpwebResponse = (HttpWebResponse)httpwebRequest.GetResponse();
          responseStream = new StreamReader(httpwebResponse.GetResponseStream());
          response = responseStream.ReadToEnd();
        }

        // Counts the reply by encoding it back to UTF-8, so a three-letter Cyrillic reply counts
        // as 6 bytes.
        receivedBytes=encoding.GetByteCount(response);
        OverallReceivedBytes+=receivedBytes;
      }
      catch (System.Net.WebException e)
      {
        // Codes: -1 for name resolution, protocol and other errors, -2 for timeout, -3 for a
        // closed connection; a cancelled request gives 0, which Send treats as success unless the
        // cancelled flag is set.
        switch (e.Status)
        {
          case WebExceptionStatus.NameResolutionFailure: resultCode = -1; break;
          case WebExceptionStatus.RequestCanceled: resultCode = 0; break;
          case WebExceptionStatus.ConnectionClosed : resultCode = -3; break;
          case WebExceptionStatus.Timeout : resultCode = -2; break;
          case WebExceptionStatus.ProtocolError:
          default: resultCode = -1 ; break;
        }

        Global.Log(this,e,"#Q: Ошибка в потоке обмена данными с сервером");
      }
      catch (Exception e)
      {
        resultCode = -1;
        Global.Log(this,e,"Ошибка в потоке обмена данными с сервером");
      }
      finally
      {
        working=false;
      }
    }


    /// <summary>
    /// Вызывается, когда пользователь нажимает кнопку отменить в мессаджбоксе ожидания
    /// </summary>
    public void OnCancel(object sender, EventArgs e)
    {
      // working is cleared so Connect's loop exits; connections are closed before lockflag is
      // taken because the worker may hold it while blocked in GetResponse, and aborting makes that
      // call fail and release the lock.
      working=false;
      cancelled=true;
      CloseConnections();
      lock (lockflag)
      {
        DestroyWaiter();
        Cancel(this,EventArgs.Empty);
      }
    }

    /// <summary>
    /// Releases the response, aborts the request and closes both streams; it runs after every
    /// attempt from Connect's finally block and again on cancel.
    /// </summary>
    private void CloseConnections()
    {
      if (httpwebResponse!=null)
        httpwebResponse.Close();
      if (httpwebRequest!=null)
        httpwebRequest.Abort();
      if (requestStream!=null)
        requestStream.Close();
      if (responseStream!=null)
        responseStream.Close();
    }

    public string Request
    {
      set {request=value; }
    }

    public string Response
    {
      get {return response;}
    }

    public int SendedBytes
    {
      get {return sendedBytes;}
    }

    public int ReceivedBytes
    {
      get {return receivedBytes;}
    }

    /// <summary>
    /// Resets only the shared totals; the per-request SendedBytes and ReceivedBytes keep their
    /// values.
    /// </summary>
    public void ClearCounters()
    {
      OverallReceivedBytes=0;
      OverallSendedBytes=0;
    }

    public bool AutoCrypt
    {
      get { return autoCrypt; }
      set { autoCrypt = value; }
    }

    public int ResultCode
    {
      set {resultCode = value;}
      get {return resultCode;}
    }

    public string ResultValue
    {
      get {return Global.GetResultValue(resultCode);}
    }

    /// <summary>
    /// Создает и показывает на экране окошко с предложением подождать
    /// со скрытием soft buttons
    /// </summary>
    private void CreateWaiter()
    {
      // Hides the soft input panel first on Pocket PC.
      if (Device.Platform == Device.PlatformType.PocketPC)
      {
        InputPanel ip=new InputPanel();
        if (ip.Enabled) ip.Enabled=false;
      }

      mwWait=new mwWaitControl(this);

      // Disables the screen underneath before pushing the wait control, so it takes no input until
      // DestroyWaiter re-enables whichever screen is then current.
      ScreenManager.GetCurrentScreenItem().GetControl().Enabled=false;

      ScreenManager.GoForward(mwWait);
    }

    /// <summary>
    /// Удаляет окно ожидания со скрытием soft buttons
    /// </summary>
    private void DestroyWaiter()
    {
      // If going back leaves no current screen, the removed screen is pushed again so there is
      // still a control to re-enable.
      IScreenable ib = ScreenManager.GetCurrentScreenItem();
      ScreenManager.GoBack();

      if(ScreenManager.GetCurrentScreenItem() == null)
        ScreenManager.GoForward(ib);

      ScreenManager.GetCurrentScreenItem().GetControl().Enabled=true;

    }
    
    public string StoreFileName
    {
      get { return Global.SettingsPath + "\\transport.dat"; }
    }

    /// <summary>
    /// Writes a Transport root with four child elements in the order Load reads them; autoUpdate is
    /// written as True or False, which bool.Parse accepts on load.
    /// </summary>
    public void Save()
    {
	  XmlTextWriter writer = null;
	  try
      {
        writer = new XmlTextWriter(StoreFileName, System.Text.Encoding.UTF8);
        writer.Formatting=Formatting.Indented;
        writer.Indentation= 4;
        writer.WriteStartElement("Transport");

        writer.WriteStartElement("OverallReceivedBytes");
        writer.WriteString(OverallReceivedBytes.ToString());
        writer.WriteEndElement();

        writer.WriteStartElement("OverallSendedBytes");
        writer.WriteString(OverallSendedBytes.ToString());
        writer.WriteEndElement();

        writer.WriteStartElement("RecentSuccessUrl");
        writer.WriteString(recentSuccessUrl);
        writer.WriteEndElement();

        writer.WriteStartElement("AutoUpdate");
        writer.WriteString(autoUpdate.ToString());
        writer.WriteEndElement();
        
        

        writer.WriteEndElement();

        writer.Flush();
      }
      catch (Exception e)
      {
        Global.Log(this, e, "Ошибка при сохранении настроек сети");
      }
	  finally
	  {
		if (writer != null) 
		{
			writer.Close();
		}
	  }
    }
	
    /// <summary>
    /// Reads the elements strictly in Save's order. Both byte counters are required: a missing or
    /// non-numeric one stops loading and is logged, and later values keep their current state.
    /// RecentSuccessUrl and AutoUpdate each sit in their own try, so a file without them still
    /// loads.
    /// </summary>
    public void Load()
    {
      if (!File.Exists(StoreFileName)) return;
	  XmlTextReader reader = null;

      try
      {
        reader = new XmlTextReader (new FileStream(StoreFileName, FileMode.Open)) ;
        reader.WhitespaceHandling= WhitespaceHandling.Significant ;
        reader.ReadStartElement("Transport");

        reader.ReadStartElement("OverallReceivedBytes");
        OverallReceivedBytes = Int32.Parse(reader.ReadString());
        reader.ReadEndElement();

        reader.ReadStartElement("OverallSendedBytes");
        OverallSendedBytes = Int32.Parse(reader.ReadString());
        reader.ReadEndElement();
        try
        {
          recentSuccessUrl = reader.ReadElementString("RecentSuccessUrl");
        }
        catch(Exception)
        {}
        try
        {
          autoUpdate = bool.Parse(reader.ReadElementString("AutoUpdate"));
        }
        catch {}
        

        reader.ReadEndElement();
      }
      catch (Exception e)
      {
        Global.Log(this, e, "Ошибка при загрузке сетевых настроек");
      }
	  finally
	  {
		if (reader != null) 
		{
			reader.Close();
		}
	  }
    }
  }
}
