using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using aspNetEmailInternal;

namespace aspNetEmail {
  /// <summary>
  /// A class to extract data about a form, such as form elements,
  /// and post data for the form.
  /// </summary>
  public class HtmlFormUtility {
    //
    // private instance fields
    //
    private System.Text.Encoding defaultEncoding = Encoding.Default;
    private FormData theForm = new FormData();
    private bool followFormRedirects = true;
    private int formIndex = 0;
    private string formUrl;
    private HtmlUtility htmlUtility;
    private NameValueCollection formValues = new NameValueCollection();
    private string rawText;
    private string respondingUrl;

    public HtmlFormUtility() {}

    public HtmlFormUtility(HtmlUtility htmlUtility) {
      this.HtmlUtility = htmlUtility;
    }

    public void AddFormValue(string name, string value) {
      this.AddFormValue(name, value, true);
    }

    /// <summary>
    /// Adds a new form value to the formValues collection for use in post requests
    /// </summary>
    /// <param name="name">name of the value</param>
    /// <param name="value">the value to send</param>
    /// <param name="overwrite">if true, overwrite source form value with same name, otherwise keep existing form value</param>
    public void AddFormValue(string name, string value, bool overwrite) {
      // Load the form values if not found
      if(formValues == null) {
        formValues = new System.Collections.Specialized.NameValueCollection();
      }
      // ignore the requests that are empty
      if(name == null || name.Trim().Length == 0) {
        return;
      }

      // Computed before the null check so that it can be used further down. It is stored by both
      // branches, so entries in FormValues are always encoded.
      string encodedValue = HttpUtility.UrlEncodeUnicode(value);
      this._trace(StringDecoder.Decode("ᒹᓛᓘᓌᓎᓜᓜᓒᓗᓐᒉᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓗᓊᓖᓎᒘᓟᓊᓕᓞᓎᒉᓄ") + name + StringDecoder.Decode("ᒦᒋ") + value + StringDecoder.Decode("ᒋᓆᑶᑳ"));

      if(overwrite) {
        if(value != null) {
          formValues[name] = encodedValue;
        }
        else {
          // With overwrite set, passing null deletes the field, so that field is not sent on
          // submit.
          formValues.Remove(name);
        }
      }
      else {
        if(value == null) {
          // Without overwrite, null is treated as an empty value, so the name is still added when
          // it is not yet present.
          value = string.Empty;
        }
        // The first value added for a name wins. Values parsed from the page also go through here
        // without overwrite, so a value the caller added before LoadForm is kept over the page's
        // value.
        if(formValues[name] == null) {
          _trace(StringDecoder.Decode("ᒪᓍᓍᓒᓗᓐᒉᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓗᓊᓖᓎᒘᓟᓊᓕᓞᓎᒉᓝᓘᒉᓝᓑᓎᒉᒯᓘᓛᓖᒿᓊᓕᓞᓎᓜᒉᓄ") + name + StringDecoder.Decode("ᒦᒋ") + value + StringDecoder.Decode("ᒋᓆᑶᑳ"));
          formValues[name] = encodedValue;
        }
        else {
          _trace(StringDecoder.Decode("ᒪᒉᓟᓊᓕᓞᓎᒉᓏᓘᓛᒉ")
              + name + StringDecoder.Decode("ᒉᓊᓕᓛᓎᓊᓍᓢᒉᓎᓡᓒᓜᓝᓜᒉᓒᓗᒉᓝᓑᓎᒉᒯᓘᓛᓖᒉᒬᓘᓕᓕᓎᓌᓝᓒᓘᓗᒉᓠᓒᓝᓑᒉᓝᓑᓎᒉᓟᓊᓕᓞᓎᒉᒋ")
              + formValues[name]
              + StringDecoder.Decode("ᒋᑶᑳ"));
        }
      }
    }

    /// <summary>
    /// loads the form specified by the FormIndex property or
    /// the first form if that property hasn't been specified
    /// </summary>
    public void LoadForm() {
      this.LoadForm(FormUrl);
    }

    /// <summary>
    /// Loads the form at the supplied url, using the 
    /// FormIndex property.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public void LoadForm(string url) {
      this.LoadForm(url, FormIndex);
    }

    /// <summary>
    /// Loads the form at the supplied url and index.  The formIndex
    /// is a zero based number, where the first form is zero, and 
    /// each other form plus one.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="formIndex"></param>
    /// <returns></returns>
    public void LoadForm(string url, int formIndex) {
      // store the url in the form url property
      formUrl = url;
      // validate parameters
      if(formUrl == null || formUrl.Trim().Length == 0) {
        throw new ArgumentNullException(StringDecoder.Decode("ᒯᓘᓛᓖᒾᓛᓕ"), StringDecoder.Decode("ᒽᓑᓎᒉᒯᓘᓛᓖᒾᓛᓕᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
      }
      // if a valid index was specified, use it, otherwise use the value of the property
      if(formIndex > -1) {
        FormIndex = formIndex;
      }
      // make sure the HtmlUtility is loaded
      if(htmlUtility == null) {
        throw new ArgumentNullException(StringDecoder.Decode("ᒱᓝᓖᓕᒾᓝᓒᓕᓒᓝᓢ"), StringDecoder.Decode("ᒽᓑᓎᒉᒱᓝᓖᓕᒾᓝᓒᓕᓒᓝᓢᒉᓙᓛᓘᓙᓎᓛᓝᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
      }

      _trace(StringDecoder.Decode("ᒸᓙᓎᓗᓒᓗᓐᒉᓏᓘᓛᓖᒉᓕᓘᓌᓊᓝᓎᓍᒉᓊᓝᒉ") + formUrl + StringDecoder.Decode("ᑶᑳ"));

      // Sends the HtmlUtility's current Referrer with the page request.
      WebResponse myHttpWebResponse = htmlUtility.OpenUrl(formUrl, htmlUtility.Referrer);
      // The page is always decoded with Encoding.Default, whatever charset the response declares.
      StreamReader reader = new StreamReader(myHttpWebResponse.GetResponseStream(), defaultEncoding);
      string html = reader.ReadToEnd();
      reader.Close();
      this._analyzeForms(html);
    }

    public void Submit() {
      _submitUsingForm(this.theForm);
    }

    public void Submit(bool parse) {
      _submitUsingForm(this.theForm);
      if(parse && this.HtmlUtility != null) {
        // Loads the response into the HtmlUtility, using the responding URL (after any redirect)
        // as the page address.
        this.HtmlUtility.LoadString(this.RawText, this.RespondingUrl, true);
      }
    }

    /// <summary>
    /// Removes the form value specified
    /// </summary>
    /// <param name="name">Name of form field to remove from the Form Values collection</param>
    public void RemoveFormValue(string name) {
      // Calling Remove on a name that is not present does nothing, so the guard only skips the
      // call on an empty collection.
      if(formValues != null && formValues.Count > 0) {
        this.formValues.Remove(name);
      }
    }

    /// <summary>
    /// This function performs the analysis of a given 
    /// html segment and locates all the forms within,
    /// then analyzes the form at the FormIndex.
    /// </summary>
    /// <param name="html">Html to be searched for forms</param>
    private void _analyzeForms(string html) {
      MatchCollection myMatchCollection = MailPatterns.FormMatcher.Matches(html);
      int matchCount = myMatchCollection.Count;
      // If the page has no form matches, nothing is parsed and no exception is raised. The earlier
      // form data and values stay as they were.
      if(matchCount > 0) {
        // Indexes are zero based. With 3 forms on the page, indexes 0 to 2 are accepted and 3
        // throws.
        if(formIndex < myMatchCollection.Count) {
          _analyzeForm(myMatchCollection[formIndex].Value);
        }
        else {
          throw new ArgumentException(StringDecoder.Decode("ᒽᓑᓎᒉᒯᓘᓛᓖᒲᓗᓍᓎᓡᒉᓒᓜᒉᓊᒉᓣᓎᓛᓘᒉᓋᓊᓜᓎᓍᒉᓒᓗᓍᓎᓡᒕᒉᓊᓗᓍᒉᓖᓞᓜᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᓝᓑᓎᒉᓗᓞᓖᓋᓎᓛᒉᓘᓏᒉᒥᒯᓘᓛᓖᒧᒉᓝᓊᓐᓜᒉᓏᓘᓞᓗᓍᒉᓘᓗᒉᒉ") + formUrl +
            StringDecoder.Decode("ᒗᒉᒬᓞᓛᓛᓎᓗᓝᓕᓢᒉᓝᓑᓎᓛᓎᒉᓊᓛᓎᒉᓘᓗᓕᓢᒉ") +
            myMatchCollection.Count.ToString() + StringDecoder.Decode("ᒉᓏᓘᓛᓖᒉᓝᓊᓐᓜᒉᓏᓘᓞᓗᓍᒉᓘᓗᒉᓝᓑᓒᓜᒉᓙᓊᓐᓎᒕᒉᓛᓎᓜᓞᓕᓝᓒᓗᓐᒉᓒᓗᒉᓝᓑᓎᒉᓖᓊᓡᓒᓖᓞᓖᒉᓊᓕᓕᓘᓠᓊᓋᓕᓎᒉᒯᓘᓛᓖᒲᓗᓍᓎᓡᒉᓘᓏᒉ") +
            (myMatchCollection.Count - 1).ToString() + StringDecoder.Decode("ᒗ"));
        }
      }
    }


    /// <summary>
    /// This function submits the supplied form object
    /// using the HtmlUtility (which has registered 
    /// the URL that was intended to generate the response)
    /// </summary>
    /// <param name="theForm">form object to submit</param>
    private void _submitUsingForm(FormData theForm) {
      if(this.HtmlUtility == null) {
        throw new ArgumentNullException(StringDecoder.Decode("ᒱᓝᓖᓕᒾᓝᓒᓕᓒᓝᓢ"), StringDecoder.Decode("ᒽᓑᓎᒉᒱᓝᓖᓕᒾᓝᓒᓕᓒᓝᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓠᓑᓎᓗᒉᓜᓞᓋᓖᓒᓝᓝᓒᓗᓐᒉᓊᒉᓏᓘᓛᓖᒗ"));
      }

      if(theForm != null) {
        string formActionUrl = string.Empty;
        // build the url for this form
        try {
          formActionUrl = new System.Uri(new System.Uri(this.FormUrl), theForm.Action).ToString();
        }
        catch {
          // form action may not be a valid uri
        }

        string formInputData = string.Empty;
        // build the input data for this form
        foreach(string key in this.formValues) {
          formInputData += HttpUtility.UrlEncodeUnicode(key) + StringDecoder.Decode("ᒦ") + this.formValues[key] + StringDecoder.Decode("ᒏ");
        }
        // remove the last "&"
        if(formInputData.EndsWith(StringDecoder.Decode("ᒏ"))) {
          // Removes the trailing separator. For example, a=1&b=2& becomes a=1&b=2.
          formInputData = formInputData.Remove((formInputData.Length-1), 1);
        }
        this._trace(StringDecoder.Decode("ᒼᓞᓋᓖᓒᓝᓝᓒᓗᓐᒉᓏᓘᓛᓖᒉᓝᓘᒉ") + formActionUrl + StringDecoder.Decode("ᑶᑳ"));
        this._trace(StringDecoder.Decode("ᓄᒯᓘᓛᓖᒭᓊᓝᓊᓆᑶᑳ") + formInputData + StringDecoder.Decode("ᑶᑳᓄᒘᒯᓘᓛᓖᒭᓊᓝᓊᓆᑶᑳ"));

        // may be altered in a GET, if so, alter the url to do a 
        // get instead of post
        byte[] inputDataBytes = null;
        // Method() never returns null, so the null test only guards the comparison. A match sends
        // the data in the URL and no request body.
        if(theForm.Method() != null && theForm.Method().ToUpper() == StringDecoder.Decode("ᒰᒮᒽ")) {
          if(formInputData != null && formInputData.Length > 0) {
            // look to see if the url is already at least 1 param
            if(formActionUrl.IndexOf(StringDecoder.Decode("ᒨ")) > 0) {
              // need to preface with &
              formActionUrl += StringDecoder.Decode("ᒏ");
            }
            else {
              // first param, do not need the &
              formActionUrl += StringDecoder.Decode("ᒨ");
            }
          }
          // Runs even when the data is empty, which leaves the URL unchanged.
          formActionUrl += formInputData;
        } 
        else if(formInputData != null) {
          // default, assume it's POST
          inputDataBytes = ASCIIEncoding.ASCII.GetBytes(formInputData);
        }

        // The raw action is passed alongside the resolved URL, together with the form's method and
        // content type.
        WebResponse result = 
          this.HtmlUtility.OpenWebRequest(
          formActionUrl,
          theForm.Action,
          theForm.Method(),
          theForm.ContentType(),
          this.FollowFormRedirects,
          inputDataBytes);

        // read the response from the server into a meaningful string
        System.IO.StreamReader reader = new System.IO.StreamReader(result.GetResponseStream(), this.defaultEncoding);
        this.rawText = reader.ReadToEnd();
        reader.Close();
        // When redirects are followed, this is the final address rather than the one requested.
        this.respondingUrl = result.ResponseUri.ToString();

        this._trace(StringDecoder.Decode("ᒻᓎᓜᓙᓘᓗᓍᓒᓗᓐᒉᒾᓛᓒᒉᓏᓛᓘᓖᒉᓏᓘᓛᓖᒉᓜᓞᓋᓖᓒᓝᒣᒉ") + respondingUrl + StringDecoder.Decode("ᑶᑳ"));
        this._trace(StringDecoder.Decode("ᓄᒯᓘᓛᓖᒻᓎᓜᓞᓕᓝᓜᓆᑶᑳ") + this.rawText + StringDecoder.Decode("ᑶᑳᓄᒘᒯᓘᓛᓖᒻᓎᓜᓞᓕᓝᓜᓆᑶᑳ"));
      }

    }

    /// <summary>
    /// This function identifies the form elements that exist in the 
    /// given html segment.  The form tag itself provides the form's
    /// attributes, and each input element is stored in a flat structure.
    /// </summary>
    /// <param name="html"></param>
    private void _analyzeForm(string html) {
      this._trace(StringDecoder.Decode("ᒹᓛᓘᓌᓎᓜᓜᓒᓗᓐᒉᒯᓘᓛᓖᑶᑳ"));
      this._trace(html + StringDecoder.Decode("ᑶᑳ"));

      // search through the form and pull out only the 
      // input elements or the actual attributes
      // at the start of the form.

      // check the formTag
      if(theForm == null) {
        // theForm is not reset between loads. ParseInputs keeps the first method and action it
        // sees, so loading a second form with the same instance keeps the earlier ones.
        theForm = new FormData();
      }
      // get all the inputTags I can see.
      MatchCollection myMatchCollection = MailPatterns.HtmlTagMatcher.Matches(html);
      foreach(Match myMatch in myMatchCollection) {
        string myMatchCollectionValue = myMatch.Value;
        if(myMatchCollectionValue.Trim().Length != 0) {
          string myTagName = myMatch.Groups[StringDecoder.Decode("ᓝᓊᓐᓗᓊᓖᓎ")].Value.ToLower().Trim();
          if(myTagName == StringDecoder.Decode("ᓏᓘᓛᓖ")) {
            // Only the form tag's own attributes are read here. Input tags become values, and
            // other tags are ignored.
            theForm.ParseInputs(myMatch);
          }
          else if(myTagName == StringDecoder.Decode("ᓒᓗᓙᓞᓝ")) {
            _initializeFormElement(myMatch, myMatchCollectionValue);
          }
        }
      }
      this._trace(StringDecoder.Decode("ᒭᓘᓗᓎᒉᒹᓛᓘᓌᓎᓜᓜᓒᓗᓐᒉᒯᓘᓛᓖᑶᑳ"));
    }

    /// <summary>
    /// initializes a known form element with the given match objects
    /// </summary>
    /// <param name="myMatch"></param>
    /// <param name="frmElementTag"></param>
    private void _initializeFormElement(Match myMatch, string frmElementTag) {
      FormInput myFormValues = new FormInput();
      bool isValueTag = false;
      // The attribute groups are read by the same capture index, which assumes the name and value
      // captures line up one to one.
      for(int i = 0; i < myMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; i++) {
        string attributeName = myMatch.Groups[StringDecoder.Decode("ᓏᓞᓕᓕᒪᓝᓝᓛᓒᓋᓞᓝᓎ")].Captures[i].Value;
        if(attributeName.Trim().ToLower() == StringDecoder.Decode("ᓌᓑᓎᓌᓔᓎᓍ")) {
          // This attribute only flags the input as selected. Its value is not read.
          isValueTag = true;
        }
        else {
          string att = myMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[i].Value.ToLower();
          string val = myMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[i].Value.Trim();
          val = ByteFormatter.Decode( val );

          if(att == StringDecoder.Decode("ᓝᓢᓙᓎ")) {
            myFormValues.Type = val;
          }
          else if(att == StringDecoder.Decode("ᓗᓊᓖᓎ")) {
            myFormValues.Name = val;
          }
          else if(att == StringDecoder.Decode("ᓟᓊᓕᓞᓎ")) {
            // A value equal to this literal counts as empty.
            if(val == StringDecoder.Decode("ᒋᒋ")) {
              myFormValues.Value = string.Empty;
            }
            else {
              myFormValues.Value = val;
            }
          }
        }
      }

      // only save the form value if either:
      // 1) it's not a selectable input
      // 2) it is a selectable input, and it is selected,
      //    which means it will be sent by the form.
      if(myFormValues.Type.ToLower() == StringDecoder.Decode("ᓛᓊᓍᓒᓘ")
        || myFormValues.Type.ToLower() == StringDecoder.Decode("ᓌᓑᓎᓌᓔᓋᓘᓡ")) {

        if(isValueTag) {
          if(myFormValues.Value.Length == 0) {
            myFormValues.Value = StringDecoder.Decode("ᓘᓗ");
          }
          this.AddFormValue(myFormValues.Name, myFormValues.Value, false);
        }
      }
      else {
        // Every other input is added even if its name is empty. AddFormValue then ignores it.
        this.AddFormValue(myFormValues.Name, myFormValues.Value, false);
      }

    }

    /// <summary>
    /// Tracing is skipped when no HtmlUtility is set, so nothing is logged before one is assigned.
    /// </summary>
    private void _trace(string text) {
      if(text == null) {
        return;
      }
      if(this.htmlUtility == null) {
        return;
      }
      this.htmlUtility.LogLine(text);
    }

    //
    // private classes / private structs
    //
    private class FormData {
      public FormData() {}

      public void ParseInputs(Match myMatch) {
        for(int i = 0; i < myMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; i++) {
          string attribute = myMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[i].Value.ToLower();
          string val = myMatch.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[i].Value.Trim();
          val = ByteFormatter.Decode( val );
          if(attribute == StringDecoder.Decode("ᓖᓎᓝᓑᓘᓍ")) {
            // The first method attribute wins. It is stored in upper case.
            if(__Method == null) {
              this.Method(val.ToUpper());
            }
          }
          else if(attribute == StringDecoder.Decode("ᓊᓌᓝᓒᓘᓗ")) {
            // The action is taken only while it is still null or empty. The Action property can
            // replace it afterwards.
            if( (this.Action == null) || (this.Action == string.Empty) ) {
              this.Action = val;
            }
          }
        }

      }

      //
      // private fields
      //
      private string __ContentType = StringDecoder.Decode("ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒘᓡᒖᓠᓠᓠᒖᓏᓘᓛᓖᒖᓞᓛᓕᓎᓗᓌᓘᓍᓎᓍ");
      private string __Method = null;
      public string Action = string.Empty;
      //
      // accessors
      //
      public string ContentType() {
        return __ContentType;
      }

      public void ContentType(string value) {
        if(value == null) {
          __ContentType = StringDecoder.Decode("ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒘᓡᒖᓠᓠᓠᒖᓏᓘᓛᓖᒖᓞᓛᓕᓎᓗᓌᓘᓍᓎᓍ");
        }
        else {
          __ContentType = value;
        }
      }

      /// <summary>
      /// Never returns null. When the form gives no method, a fixed default is returned.
      /// </summary>
      public string Method() {
        // just return POST if not specified in the form
        if(__Method == null) {
          return StringDecoder.Decode("ᒹᒸᒼᒽ");
        }
        else {
          return __Method;
        }
      }

      public void Method(string value) {
        if(value == null) {
          __Method = StringDecoder.Decode("ᒹᒸᒼᒽ");
        }
        else {
          __Method = value;
        }
      }
    }

    private class FormInput {
      public string Name = string.Empty;
      public string Type = string.Empty;
      public string Value = string.Empty;

      public FormInput() {}
    }


    //
    // public properties
    //
    public string Action {
      get {
        return this.theForm.Action;
      }
      set {
        this.theForm.Action = value;
      }
    }

    public string ContentType {
      get {
        return this.theForm.ContentType();
      }
      set {
        this.theForm.ContentType(value);
      }
    }
    #region public properties

    public bool FollowFormRedirects {
      get {
        return this.followFormRedirects;
      }
      set {
        this.followFormRedirects = value;
      }
    }

    public int FormIndex {
      get {
        return this.formIndex;
      }
      set {
        if(formIndex < 0) {
          throw new ArgumentOutOfRangeException(StringDecoder.Decode("ᒯᓘᓛᓖᒲᓗᓍᓎᓡ"), StringDecoder.Decode("ᒯᓘᓛᓖᒲᓗᓍᓎᓡᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙᒗ"));
        }
        else {
          formIndex = value;
        }
      }
    }

    public string FormUrl {
      get {
        return this.formUrl;
      }
      set {
        this.formUrl = value;
      }
    }

    public NameValueCollection FormValues {
      get {
        return this.formValues;
      }
    }

    public HtmlUtility HtmlUtility {
      get {
        return this.htmlUtility;
      }
      set {
        this.htmlUtility = value;
      }
    }

    public string RawText {
      get {
        return this.rawText;
      }
      set {
        this.rawText = value;
      }
    }

    public string RespondingUrl {
      get {
        return this.respondingUrl;
      }
      set {
        this.respondingUrl = value;
      }
    }

    #endregion public properties

  }
}
