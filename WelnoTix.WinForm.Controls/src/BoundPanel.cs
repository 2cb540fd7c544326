/*
 * A user control that edits one entity object held in a public field of its parent form. It finds
 * that field, a repository on the same form and a matching SearchableListView, all by reflection.
 * InitializeControls must run after the control has a parent, and runs these lookups in a fixed
 * order before sizing the controls that PropertyBinder places into Canvas. The save, new, delete
 * and copy buttons call Upsert or Delete on the repository by name, write the object back to the
 * form field and refresh the list view and the form's FillBoundLists method. The InFill flag is
 * shared by these paths: while it is set, SaveObject and the resize logic do nothing.
 */
using WelnoTix.Attributes;
using WelnoTix.ObjectExtensions;
using WelnoTix.MongoDbFramework;
using WelnoTix.Windows.Forms.Extensions;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
namespace WelnoTix.WinForm.Controls;

/// <summary>
/// Initialize, required by IInitializable, only forwards to InitializeControls.
/// </summary>
public class BoundPanel : UserControl, IInitializable
{
    /// <summary>
    /// Set by GetObjectFromParent from the parent form field named MyObjectName. It is replaced by
    /// the result of Upsert, by a new instance in btnNew_Click, or by a clone in btnCopy_Click.
    /// </summary>
    private object MyObject;
    /// <summary>
    /// Kept as object because the repository is used only by reflection, through its Upsert, Delete
    /// and Find methods.
    /// </summary>
    private object MyRepository;
    /// <summary>
    /// Set by GetParent to the first SearchableListView whose MyObjectName equals this panel's. It
    /// stays null when there is no match, and every list update then gets skipped.
    /// </summary>
    private SearchableListView myListViewControl;
    /// <summary>
    /// GetParent sets this to the nearest Form ancestor, or to null when there is none.
    /// GetObjectFromParent and SetParentObject act only when it is a Form.
    /// </summary>
    public System.Windows.Forms.Control MyParentForm;
    /// <summary>
    /// Invoked at the start of SaveObject, before the object is read again from the form field and
    /// upserted. A handler can therefore still change that field.
    /// </summary>
    public System.Action SaveClick;
    /// <summary>
    /// Invoked after the new instance has been written into the parent form field.
    /// </summary>
    public System.Action NewClick;
    /// <summary>
    /// Invoked only after the user confirms and the repository Delete call returns. It is not
    /// invoked when the user cancels.
    /// </summary>
    public System.Action DeleteClick;
    /// <summary>
    /// Its Tick handler stops it and runs AdjustCanvasControlSize once. A single Start therefore
    /// gives one adjustment, RESIZE_DEBOUNCE_MS later.
    /// </summary>
    private System.Windows.Forms.Timer resizeTimer;
    private const int RESIZE_DEBOUNCE_MS = 150;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Panel Canvas;
    private System.Windows.Forms.Button btnSave;
    private System.Windows.Forms.Button btnNew;
    private System.Windows.Forms.Button btnDelete;
    private System.Windows.Forms.Button btnCopy;

    /// <summary>
    /// Name of a public field on the parent form that holds the entity. The same name selects the
    /// matching SearchableListView.
    /// </summary>
    [Browsable(true)]
    [Category("Data Binding")]
    [Description("Name des Objekts (Feld des Formulars), an das gebunden wird")]
    [TypeConverter(typeof(ObjectNameConverter))]
    public string MyObjectName { get; set; }
    /// <summary>
    /// Name of a control on the parent form, searched recursively. On each resize it is moved to 10
    /// px below this panel.
    /// </summary>
    public string MyControlBeyondName { get; set; }
    /// <summary>
    /// The parent form is searched first for a property with this name, then for a field.
    /// </summary>
    public string MyRepositoryName { get; set; }
    public bool ShowDefaultButtons { get; set; } = true;
    public bool ShowCopyButton { get; set; } = true;
    /// <summary>
    /// When false, InitializeControls sets the height to the lowest child bottom plus 10 px.
    /// </summary>
    public bool AdjustHeightToParent { get; set; } = false;
    public string MyListView { get; set; }
    public bool ShowSelectionBox { get; set; } = false;
    /// <summary>
    /// When true, the list view is refilled after each successful Upsert.
    /// </summary>
    public bool AutoFillListView { get; set; } = true;
    /// <summary>
    /// Passed unchanged to PropertyBinder.FromObject.
    /// </summary>
    public bool AutoSave { get; set; } = true;
    /// <summary>
    /// True while controls are being filled or the form field is being replaced. It starts as true,
    /// so SaveObject ignores calls until InitializeControls has finished. AdjustCanvasControlSize
    /// also does nothing while it is set.
    /// </summary>
    public bool InFill = true;
    
    // Cache f?r ComboBox-Breiten, um wiederholte Berechnungen zu vermeiden
    private Dictionary<System.Windows.Forms.ComboBox, int> comboBoxWidthCache = new Dictionary<System.Windows.Forms.ComboBox, int>();
    // Minimale Gr??e f?r das Canvas-Panel, die f?r die Anzeige aller Controls erforderlich ist
    private System.Drawing.Size canvasMinSize = System.Drawing.Size.Empty;

    /// <summary>
    /// Builds x =&gt; x.Property == value, typed as Func&lt;T,bool&gt; for the runtime type of obj.
    /// Example: a Customer object, "Name" and "Bob" give x =&gt; x.Name == "Bob". An unknown
    /// property name throws ArgumentException.
    /// </summary>
    public static LambdaExpression GenerateLambda(object obj, string propertyName, object propertyValue)
    {
        Type objectType = obj.GetType();
        var param = Expression.Parameter(objectType, "x");
        var property = objectType.GetProperty(propertyName);
        if (property == null)
        {
            throw new ArgumentException("Property '" + propertyName + "' not found in type " + objectType.Name);
        }

        var member = Expression.Property(param, property);
        // The constant is typed as the property type so that both operands of Equal match. A value
        // that cannot be assigned to that type makes Expression.Constant throw.
        var constant = Expression.Constant(propertyValue, property.PropertyType);
        var body = Expression.Equal(member, constant);
        var lambdaType = typeof(Func<,>).MakeGenericType(objectType, typeof(bool));
        return Expression.Lambda(lambdaType, body, param);
    }

    public BoundPanel()
    {
        // The designer code already subscribes ResizeMe and the button Click handlers.
        // InitializeControls and FromObject later detach and re-attach them.
        InitializeComponent();
        
        // Timer f?r Debouncing der Resize-Events initialisieren
        resizeTimer = new System.Windows.Forms.Timer();
        resizeTimer.Interval = RESIZE_DEBOUNCE_MS;
        resizeTimer.Tick += ResizeTimer_Tick;
    }
    private void BoundPanel_Load(object sender, EventArgs e)
    {
    }

    public void Initialize()
    {
        InitializeControls();
    }

    /// <summary>
    /// Each step depends on the one before. GetParent supplies the form and list view, the object
    /// and repository are read from that form, FromObject builds the Canvas controls, and only then
    /// can sizes be measured.
    /// </summary>
    public void InitializeControls()
    {
        InFill = true;
        // Sicherstellen, dass jeder Resize-Handler nur einmal gebunden ist (trotz mehrfachem Aufruf zur Designzeit)
        this.Resize -= this.ResizeMe;
        this.Resize += this.ResizeMe;

        // In the designer there is no real parent form to search by reflection, so only the resize
        // hook is set up.
        if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
        {
            return;
        }

            GetParent();
        GetObjectFromParent();
        GetRepositoryFromParent();
        FromObject();
        // The returned list is not kept here. The call still queries the repository with Find and
        // throws if the repository does not derive from MongoRepository<,>.
        GetAllIds();
        
        if (AdjustHeightToParent)
        {
            WinFormExtender.AdjustHeightToParent(this, 10, 0);
        }
        else
        {
            // H?he an den tiefsten Control-Punkt anpassen
            int bottomY = 0;
            // This loop covers the direct children, meaning the buttons and Canvas. Example:
            // Canvas at Y 33 with height 30 has bottom 63, so the panel height becomes 73.
            foreach (Control ctrl in this.Controls)
            {
                if (ctrl.Bottom > bottomY)
                    bottomY = ctrl.Bottom;
            }
            this.Height = bottomY + 10;
        }
        // The canvas sits below the button row, with 10 px margins left, right and bottom.
        // Example: an 811x80 panel gives a 791x30 canvas.
        this.Canvas.Location = new System.Drawing.Point(10, 40);
        this.Canvas.Size = new System.Drawing.Size(this.Width - 20, this.Height - 50);
        
        // ComboBox-Breiten cachen bevor sie angepasst werden
        CacheComboBoxWidths();
        
        InitialAdjustControls();
        
        // Only from here on do resize events and SaveObject do any work.
        InFill = false;
    }
    
    /// <summary>
    /// Gives the first widths. Each text box stretches to 10 px short of the canvas right edge.
    /// Each combo box gets its measured text width, capped by canvas client width minus 40 (at
    /// least 100). A MaxControlWidth attribute caps both. Labels keep their size, and any exception
    /// is swallowed.
    /// </summary>
    private void InitialAdjustControls()
    {
        try
        {
            // Pr?fe, ob Canvas g?ltig ist
            if (Canvas == null || Canvas.IsDisposed)
            {
                return;
            }
            
            // Breite des Canvas minus Margins
            int maxItemWidth = Canvas.ClientSize.Width - 40;
            // A very narrow canvas still allows 100 px items.
            if (maxItemWidth < 100)
            {
                maxItemWidth = 100;
            }
            
            // Durchlaufe alle Controls im Canvas und passe die Breite an
            foreach (Control ctrl in Canvas.Controls)
            {
                if (ctrl != null && !ctrl.IsDisposed && !(ctrl is Label))
                {
                    // Hole MaxControlWidth-Attribut f?r dieses Control
                    int? maxWidth = GetMaxControlWidthForControl(ctrl);
                    
                    if (ctrl is BoundTextBox)
                    {
                        // Example: Canvas.Width 791 and Left 120 give 661. A MaxControlWidth of
                        // 300 then reduces it to 300.
                        int maxWidthValue = Canvas.Width - 10 - ctrl.Left;
                        if (maxWidth.HasValue)
                        {
                            maxWidthValue = Math.Min(maxWidthValue, maxWidth.Value);
                        }
                        ctrl.Width = maxWidthValue;
                    }
                    else if (ctrl is BoundComboBox cbx)
                    {
                        // ComboBox-Breite aus dem Cache oder neuberechnen
                        int comboWidth;
                        if (comboBoxWidthCache.ContainsKey(cbx))
                        {
                            comboWidth = comboBoxWidthCache[cbx];
                        }
                        else
                        {
                            // A combo box that was not cached, for example one added after
                            // CacheComboBoxWidths ran, is measured once and stored.
                            comboWidth = CalculateComboBoxOptimalWidth(cbx);
                            comboBoxWidthCache[cbx] = comboWidth;
                        }
                        
                        int optimalComboWidth = comboWidth;
                        
                        // Ber?cksichtige MaxControlWidth-Attribut
                        if (maxWidth.HasValue)
                        {
                            optimalComboWidth = Math.Min(optimalComboWidth, maxWidth.Value);
                        }
                        
                        // Example: maxItemWidth 751 and a measured width of 820 set the width to
                        // 751. A width of 172 is kept as it is.
                        if (optimalComboWidth > maxItemWidth)
                        {
                            ctrl.Width = maxItemWidth;
                        }
                        else
                        {
                            ctrl.Width = optimalComboWidth;
                        }
                    }
                }
            }
            
            // Berechne die minimale Gr??e des Canvas basierend auf den Controls
            CalculateCanvasMinSize();
        }
        catch (Exception ex)
        {
            // Fehler beim initialen Anpassen ignorieren, um Crash zu vermeiden
        }
    }
    
    /// <summary>
    /// Sets canvasMinSize to the current canvas width and the lowest child bottom plus 20. Example:
    /// the lowest control ending at 250 gives a height of 270. Any exception falls back to 300x300.
    /// </summary>
    private void CalculateCanvasMinSize()
    {
        try
        {
            if (Canvas == null || Canvas.IsDisposed)
            {
                return;
            }
            
            int maxBottom = 0;
            
            // Finde den tiefsten Punkt aller Controls im Canvas
            foreach (Control ctrl in Canvas.Controls)
            {
                if (ctrl != null && !ctrl.IsDisposed)
                {
                    if (ctrl.Bottom > maxBottom)
                    {
                        maxBottom = ctrl.Bottom;
                    }
                }
            }
            
            // Breite des Canvas beibehalten, Höhe aus den Controls + etwas Padding
            canvasMinSize = new System.Drawing.Size(
                Canvas.Width,
                maxBottom + 20
            );
        }
        catch (Exception ex)
        {
            // Fehler ignorieren
            canvasMinSize = new System.Drawing.Size(300, 300);
        }
    }
    
    /// <summary>
    /// Clears the cache and measures every BoundComboBox in Canvas again. A box without a handle is
    /// stored with the 100 px fallback. That value is reused until the next InitializeControls call
    /// clears the cache.
    /// </summary>
    private void CacheComboBoxWidths()
    {
        try
        {
            comboBoxWidthCache.Clear();
            
                // Berechne ComboBox-Breiten nur f?r Controls im Canvas
                    foreach (Control ctrl in Canvas.Controls)
            {
                if (ctrl is BoundComboBox cbx && !ctrl.IsDisposed)
                {
                    int width = CalculateComboBoxOptimalWidth(cbx);
                    comboBoxWidthCache[cbx] = width;
                }
            }
        }
        catch (Exception ex)
        {
            // Fehler ignorieren
        }
    }
    
    /// <summary>
    /// Measures each non-empty item text with TextRenderer and returns the widest plus 30 px.
    /// Example: a widest item of 142 px returns 172. The result is 100 when the box has no handle,
    /// no font, no items, or when an error occurs. An item that fails to measure is skipped.
    /// </summary>
    private int CalculateComboBoxOptimalWidth(System.Windows.Forms.ComboBox comboBox)
    {
        try
        {
            if (comboBox == null || comboBox.IsDisposed || !comboBox.IsHandleCreated)
            {
                return 100; // Fallback-Breite
            }
            
            if (comboBox.Font == null)
            {
                return 100; // Fallback-Breite
            }
            
            int maxWidth = 0;
            
            // Pr?fe, ob Items vorhanden sind
            if (comboBox.Items.Count == 0)
            {
                return 100; // Fallback-Breite
            }
            
            foreach (var item in comboBox.Items)
            {
                string itemText = item?.ToString() ?? string.Empty;
                if (!string.IsNullOrEmpty(itemText))
                {
                    try
                    {
                        System.Drawing.Size textSize = System.Windows.Forms.TextRenderer.MeasureText(
                            itemText,
                            comboBox.Font
                        );
                        
                        int itemWidth = textSize.Width;
                        
                        if (itemWidth > maxWidth)
                        {
                            maxWidth = itemWidth;
                        }
                    }
                    catch
                    {
                        // Bei Fehler mit diesem Item einfach weitermachen
                    }
                }
            }
            
            // Falls keine Breite berechnet wurde, Fallback verwenden
            if (maxWidth == 0)
            {
                // Items exist but none has text. The result is then 100 + 30 = 130, not the plain
                // 100 fallback.
                maxWidth = 100;
            }
            
            // Zus?tzliche Breite f?r Scrollbar und Abstand hinzuf?gen
            return maxWidth + 30;
        }
        catch (Exception ex)
        {
            return 100; // Fallback-Breite
        }
    }
    
    /// <summary>
    /// Holt die MaxControlWidth-Attributwert f?r ein Control
    /// </summary>
    private int? GetMaxControlWidthForControl(Control control)
    {
        try
        {
            string propertyName = null;
            
            // Only BoundTextBox and BoundComboBox carry a property name. Every other control, and
            // a missing MyObject, yields null, which means no cap.
            if (control is BoundTextBox txt)
            {
                propertyName = txt.PropertyName;
            }
            else if (control is BoundComboBox cbx)
            {
                propertyName = cbx.PropertyName;
            }
            
            if (string.IsNullOrEmpty(propertyName) || MyObject == null)
            {
                return null;
            }
            
            // Only public instance properties of the current object's runtime type count.
            // Inherited attributes are included, and the first MaxControlWidth found supplies the
            // width.
            var property = MyObject.GetType().GetProperty(
                propertyName,
                BindingFlags.Public | BindingFlags.Instance
            );
            
            if (property != null)
            {
                var attr = property.GetCustomAttributes(typeof(MaxControlWidth), true)
                    .FirstOrDefault() as MaxControlWidth;
                
                if (attr != null)
                {
                    return attr.Width;
                }
            }
        }
        catch
        {
            // Fehler ignorieren
        }
        
        return null;
    }

    /// <summary>
    /// Runs on resize once InFill is false. The canvas becomes at least as large as canvasMinSize
    /// and at least as large as the panel minus its margins. Example: a 600x200 panel with a
    /// 791x270 minimum gives a 791x270 canvas, larger than the 580x150 available, so scrolling is
    /// turned on. Item widths are then recalculated from the new client width.
    /// </summary>
    private void AdjustCanvasControlSize()
    {
        try
        {
            // Pr?fe, ob Canvas g?ltig ist
            if (Canvas == null || Canvas.IsDisposed)
            {
                return;
            }
            
            if (!InFill)
            {
                // ?berpr?fe, ob das Canvas mindestens so gro? ist wie die berechnete Mindestgr??e
                // Verwende die berechnete Canvas-Gr??e oder die aktuelle Panel-Gr??e, je nachdem welcher Wert gr??er ist
                int canvasWidth = Math.Max(canvasMinSize.Width, (this.Width - 20));
                int canvasHeight = Math.Max(canvasMinSize.Height, (this.Height - 50));
                
                // Setze die minimale Canvas-Gr??e
                this.Canvas.Size = new System.Drawing.Size(canvasWidth, canvasHeight);
                
                // Wenn Canvas gr??er ist als Panel, aktiviere Scrollbars
                if (canvasWidth > (this.Width - 20) || canvasHeight > (this.Height - 50))
                {
                    this.Canvas.AutoScroll = true;
                    this.Canvas.AutoScrollMinSize = canvasMinSize;
                }
                else
                {
                    this.Canvas.AutoScroll = false;
                    this.Canvas.AutoScrollMinSize = System.Drawing.Size.Empty;
                }
                
                // Durchlaufe alle Controls im Canvas und passe die Breite an
                int maxItemWidth2 = Canvas.ClientSize.Width - 40;
                
                // Sicherstellen, dass maxItemWidth nicht zu klein ist
                if (maxItemWidth2 < 100)
                {
                    // When canvasMinSize is still Empty, this gives -40. The Math.Max(100, ...)
                    // calls below still hold every width at 100 or more.
                    maxItemWidth2 = canvasMinSize.Width - 40;
                }
                
                foreach (Control ctrl in Canvas.Controls)
                {
                    if (ctrl != null && !ctrl.IsDisposed && !(ctrl is Label))
                    {
                        // Hole MaxControlWidth-Attribut f?r dieses Control
                        int? maxWidth = GetMaxControlWidthForControl(ctrl);
                        
                        if (ctrl is BoundTextBox)
                        {
                            // Unlike InitialAdjustControls, text boxes here use the canvas client
                            // width minus 40, whatever their Left position.
                            int maxWidthValue = maxItemWidth2;
                            if (maxWidth.HasValue)
                            {
                                maxWidthValue = Math.Min(maxWidthValue, maxWidth.Value);
                            }
                            maxWidthValue = Math.Max(100, maxWidthValue);
                            
                            if (ctrl.Width != maxWidthValue)
                            {
                                ctrl.Width = maxWidthValue;
                            }
                        }
                        else if (ctrl is BoundComboBox cbx)
                        {
                            // ComboBox-Breite aus dem Cache holen oder neu berechnen (nur erste Initialisierung)
                            int comboWidth;
                            if (comboBoxWidthCache.ContainsKey(cbx))
                            {
                                comboWidth = comboBoxWidthCache[cbx];
                            }
                            else
                            {
                                comboWidth = CalculateComboBoxOptimalWidth(cbx);
                                comboBoxWidthCache[cbx] = comboWidth;
                            }
                            
                            // Example: a cached 172 with maxItemWidth2 751 stays 172. An attribute
                            // of 150 lowers it to 150, and the floor of 100 applies last.
                            int optimalComboWidth = Math.Min(comboWidth, maxItemWidth2);
                            
                            // Ber?cksichtige MaxControlWidth-Attribut
                            if (maxWidth.HasValue)
                            {
                                optimalComboWidth = Math.Min(optimalComboWidth, maxWidth.Value);
                            }
                            
                            optimalComboWidth = Math.Max(100, optimalComboWidth);
                            if (ctrl.Width != optimalComboWidth)
                            {
                                ctrl.Width = optimalComboWidth;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Fehler ignorieren
        }
    }

    /// <summary>
    /// Adjusts sizes immediately, then lets the window state decide about scrolling. Because that
    /// assignment comes after AdjustCanvasControlSize, a maximized parent form turns AutoScroll off
    /// even when the canvas is larger than the panel.
    /// </summary>
    private void ResizeMe(object sender, EventArgs e)
    {
        try
        {
            // Sofort die Controls anpassen (f?r bessere Reaktivit?t)
            AdjustCanvasControlSize();
            
            // Scrollbalken nur aktivieren, wenn das Fenster nicht maximiert ist
            if (this.ParentForm != null)
            {
                this.Canvas.AutoScroll = this.ParentForm.WindowState != FormWindowState.Maximized;
            }
            
            if (MyParentForm != null && !string.IsNullOrEmpty(MyControlBeyondName))
            {
                // Searching with true also finds controls nested in containers. The first match is
                // moved.
                var targetControl = MyParentForm.Controls
                    .Find(MyControlBeyondName, true)
                    .FirstOrDefault();
                
                if (targetControl != null)
                {
                    targetControl.Top = this.Bottom + 10;
                }
            }
        }
        catch (System.Exception ex)
        {
            // Fehler beim Resize ignorieren, um Crash zu vermeiden
        }
    }
    
    private void ResizeTimer_Tick(object sender, EventArgs e)
    {
        // Wird nach Debounce-Verz?gerung aufgerufen
        try
        {
            resizeTimer.Stop();
            AdjustCanvasControlSize();
        }
        catch (System.Exception ex)
        {
            // Fehler ignorieren
        }
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
        SaveObject();
    }

    /// <summary>
    /// Saves by calling the repository's Upsert on the object read again from the form field. It
    /// then refreshes the list view and the form's FillBoundLists, and selects the list row whose
    /// Tag matches the saved Id. Any exception is shown in a message box, so callers never receive
    /// one.
    /// </summary>
    public void SaveObject()
    {
        if (InFill)
        {
            return;
        }
        
        try
        {
            if (SaveClick != null)
            {
                SaveClick();
            }
            GetObjectFromParent();

            Type repoType = MyRepository?.GetType();
            // A repository without an Upsert method skips the save and every refresh after it, and
            // shows no message.
            MethodInfo upsertMethod = repoType?.GetMethod("Upsert");

            if (upsertMethod != null)
            {
                // The object returned by Upsert replaces MyObject, so the Id read below comes from
                // the stored result.
                MyObject = upsertMethod.Invoke(MyRepository, new[] { MyObject });


                if (myListViewControl != null && AutoFillListView)
                {
                    myListViewControl.Fill(true);
                }
                
                // FillBoundLists is looked up by name with any visibility. A form without it is
                // simply skipped.
                MethodInfo fillListsMethod = this.ParentForm.GetType().GetMethod("FillBoundLists", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fillListsMethod != null)
                {
                    fillListsMethod.Invoke(this.ParentForm, null);
                }
                
                
                if (myListViewControl != null)
                {
                    // The object needs an Id property, and every list item needs a non-null Tag.
                    // Example: Id 42 selects the item whose Tag prints as "42" and deselects every
                    // other item.
                    var keyValue = MyObject.GetType().GetProperty("Id").GetValue(MyObject).ToString();
                    foreach (System.Windows.Forms.ListViewItem item in myListViewControl.Items)
                    {
                        if (item.Tag.ToString() == keyValue)
                        {
                            item.Selected = true;
                            item.EnsureVisible();
                        }
                        else
                        {
                            item.Selected = false;
                        }
                    }
                }
            }
            
        }
        catch (Exception ex)
        {
            MessageBox.Show("AutoSave Fehler: " + ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Reads the object from the form again, asks for confirmation, then calls Delete on the
    /// repository by reflection. Choosing No returns before anything else changes. After a delete,
    /// the lists are refreshed, the first list row with the object's Id is removed and the form's
    /// bound controls are filled again.
    /// </summary>
    private void btnDelete_Click(object sender, EventArgs e)
    {

        try
        {
            GetObjectFromParent();

            Type repoType = MyRepository?.GetType();
            MethodInfo method = repoType?.GetMethod("Delete");

            if (method != null)
            {
                if (MessageBox.Show("Wollen Sie den Datensatz wirklich löschen?","Löschen",MessageBoxButtons.YesNo)==DialogResult.Yes)
                {
                    method.Invoke(MyRepository, new[] { MyObject });
                }
                else
                {
                    return;
                }
                if (DeleteClick != null)
                {
                    DeleteClick();
                }
            }


            Control c = (Control)sender;
            while (c != null && !(c is Form))
                c = c.Parent;
            
            MethodInfo fillListsMethod = this.ParentForm.GetType().GetMethod("FillBoundLists", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fillListsMethod != null)
            {
                fillListsMethod.Invoke(this.ParentForm, null);
            }

            if (myListViewControl != null)
            {
                foreach (System.Windows.Forms.ListViewItem item in myListViewControl.Items)
                {
                    // MyObject still holds the deleted entity, so its Id identifies the row to
                    // remove.
                    if (item.Tag.ToString() == MyObject.GetType().GetProperty("Id").GetValue(MyObject).ToString())
                    {
                        item.Remove();
                        break;
                    }

                }
            }

            FormFunctions.FillBoundControls(this.ParentForm);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Creates an empty instance of the current object's runtime type through its parameterless
    /// constructor and writes it into the form field. Nothing happens while MyObject is null.
    /// </summary>
    private void btnNew_Click(object sender, EventArgs e)
    {
        try
        {
            Type objectType = MyObject?.GetType();
            if (objectType != null)
            {
                MyObject = Activator.CreateInstance(objectType);
                SetParentObject();
                if (NewClick != null)
                {
                    NewClick();
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Rewires the button handlers, lays out the button row, and has PropertyBinder fill Canvas
    /// from MyObject. It then attaches the OnSelectedIndexChanged handlers. InFill stays set
    /// throughout, so changes made during filling do not save.
    /// </summary>
    public void FromObject()
    {
        InFill = true;

        bool ownButtons = false;

        // These -= calls remove the subscriptions made in InitializeComponent. The three buttons
        // therefore get a handler again only when ShowDefaultButtons is true.
        btnSave.Click -= new EventHandler(btnSave_Click);
        btnDelete.Click -= new EventHandler(btnDelete_Click);
        btnNew.Click -= new EventHandler(btnNew_Click);


        if (ShowDefaultButtons)
        {
            btnSave.Click += new EventHandler(btnSave_Click);
            btnSave.Visible = true;
            btnDelete.Click += new EventHandler(btnDelete_Click);
            btnDelete.Visible = true;
            btnNew.Click += new EventHandler(btnNew_Click);
            btnNew.Visible = true;
            this.btnCopy.Visible = ShowCopyButton;
            this.btnCopy.Click -= new EventHandler(this.btnCopy_Click);
            this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
            ownButtons = true;
        }
        // The buttons are placed left to right, 10 px apart. Example: btnSave at 3 with width 75
        // puts btnNew at 88, btnDelete at 142 and btnCopy at 222.
        btnNew.Left = btnSave.Left + btnSave.Width + 10;
        btnDelete.Left = btnNew.Left + btnNew.Width + 10;
        this.btnCopy.Left = btnDelete.Left + btnDelete.Width + 10;

        int CanvasHeight = 0;

        // The sizing code, CacheComboBoxWidths and GetControlByPropertyName all work on the
        // controls present in Canvas after this call.
        PropertyBinder.FromObject(this.Canvas, MyObject, MyObjectName, AutoSave, true);


        // GetParent leaves MyParentForm as a Form or null, so the cast succeeds when GetParent has
        // run first.
        this.BindEventHandlers(MyObject, (Form)this.MyParentForm);

        if (!ownButtons)
        {
            Canvas.Location = new Point(0, 0);
        }

        foreach (System.Windows.Forms.Control c in Canvas.Controls)
        {
            if (c.Location.Y + c.Height > CanvasHeight)
                CanvasHeight = c.Location.Y + c.Height;

        }

        InFill = false;
    }

    /// <summary>
    /// For each property of obj that has an OnSelectedIndexChangedAttribute and a matching
    /// BoundComboBox in Canvas, the form method named by the attribute is subscribed to
    /// SelectedIndexChanged. The method must fit the EventHandler signature, or CreateDelegate
    /// throws. Handlers are only added here and never removed.
    /// </summary>
    public void BindEventHandlers<T>(T obj, Form parentForm)
    {
        foreach (var prop in obj.GetType().GetProperties())
        {
            var attr = prop.GetCustomAttribute<OnSelectedIndexChangedAttribute>();
            if (attr != null)
            {
                var control = GetControlByPropertyName(prop.Name) as BoundComboBox;
                if (control != null)
                {
                    var method = parentForm.GetType().GetMethod(attr.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    if (method != null)
                    {
                        var handler = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), parentForm, method);
                        control.SelectedIndexChanged += handler;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Returns null without a parent. Otherwise it walks the repository's base types to
    /// MongoRepository&lt;,&gt;, takes the entity type from its first type argument and loads all
    /// entities with Find(x =&gt; true). For each one it collects the value of the first property
    /// marked UseForComboSelectionAttribute, or else the value of Id. Null values are skipped.
    /// </summary>
    public List<object> GetAllIds()
    {

        if (MyParentForm == null)
            return null;
        List<object> keyValues = new List<object>();


        if (MyParentForm is Form)
        {
            var repoType = MyRepository.GetType().BaseType;

            while (repoType != null && !(repoType.IsGenericType && repoType.GetGenericTypeDefinition() == typeof(MongoRepository<,>)))
            {
                repoType = repoType.BaseType;
            }

            if (repoType != null)
            {
                Type entityType = repoType.GetGenericArguments()[0];
                var idProp = entityType.GetProperty("Id");

                var selectProperty = entityType.GetProperties()
             .FirstOrDefault(prop => Attribute.IsDefined(prop, typeof(UseForComboSelectionAttribute)));

                var lambdaType = typeof(Func<,>).MakeGenericType(entityType, typeof(bool));
                var expressionType = typeof(Expression<>).MakeGenericType(lambdaType);

                // Find must have exactly the parameters (Expression<Func<T,bool>>, bool), or the
                // method is not found and an exception is thrown below.
                var findMethod = repoType
                    .GetMethod("Find", new[] { expressionType, typeof(bool) });

                if (findMethod != null)
                {
                    var param = Expression.Parameter(entityType, "x");
                    var body = Expression.Constant(true);
                    // Expression.Lambda infers Func<T,bool> from the parameter and the boolean
                    // body, so the lambda fits the expression type Find expects.
                    var lambda = Expression.Lambda(body, param);

                    // Type.Missing lets reflection use the default value of the optional bool
                    // parameter. Casting to IEnumerable<object> works through covariance when the
                    // entity is a reference type.
                    var results = findMethod.Invoke(MyRepository, new object[] { lambda, Type.Missing }) as IEnumerable<object>;

                    if (results != null)
                    {
                        PropertyInfo prop = (selectProperty != null) ? selectProperty : idProp;
                        if (prop != null)
                        {
                            foreach (var item in results)
                            {
                                object keyValue = prop.GetValue(item);
                                if (keyValue != null)
                                    keyValues.Add(keyValue);
                            }
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException($"Das Repository '{MyRepositoryName}' ist nicht vom erwarteten Typ MongoRepository<T, TId>.");
                }
            }
            else
            {
                throw new InvalidOperationException($"Das Repository '{MyRepositoryName}' ist nicht vorhanden.");
            }
        }
        return keyValues;
    }

    /// <summary>
    /// Climbs from the direct parent to the first Form. At each container it checks the direct
    /// children for a matching list view, so the nearest match wins. The form itself is searched
    /// last.
    /// </summary>
    private void GetParent()
    {
        MyParentForm = this.Parent;
        
        // Durchlaufe die Control-Hierarchie bis zur Form
        while (MyParentForm != null && !(MyParentForm is Form))
        {
            // Suche nach SearchableListView ?ber alle Wrapper
            if (myListViewControl == null)
            {
                myListViewControl = FindMatchingListView(MyParentForm);
            }
            
            MyParentForm = MyParentForm.Parent;
        }
        
        // Falls die ListView noch nicht gefunden wurde, suche nach der Form
        if (myListViewControl == null && MyParentForm != null)
        {
            myListViewControl = FindMatchingListView(MyParentForm);
        }
    }
    
    private SearchableListView FindMatchingListView(Control parent)
    {
        // Only direct children are checked. MyObjectName is read by reflection and compared as a
        // string.
        foreach (var searchableListView in parent.Controls.OfType<SearchableListView>())
        {
            var foundObject = searchableListView.GetType().GetProperty("MyObjectName");
            if (foundObject != null && foundObject.GetValue(searchableListView) as string == MyObjectName)
            {
                return searchableListView;
            }
        }
        return null;
    }

    /// <summary>
    /// Reads the public form field named MyObjectName into MyObject. The value must be non-null and
    /// derive from MongoEntity&lt;&gt;; otherwise an InvalidOperationException is thrown. When the
    /// parent is not a Form, MyObject is left unchanged.
    /// </summary>
    private void GetObjectFromParent()
    {

        if (MyParentForm is Form form)
        {
            var field = form.GetType().GetField(MyObjectName);

            if (field != null)
            {
                var objectValue = field.GetValue(form);


                if (objectValue != null)
                {
                    var repoType = objectValue.GetType().BaseType;


                    while (repoType != null && !(repoType.IsGenericType && repoType.GetGenericTypeDefinition() == typeof(MongoEntity<>)))
                    {
                        repoType = repoType.BaseType;
                    }

                    if (repoType != null)
                    {
                        MyObject = objectValue;

                    }
                    else
                    {
                        throw new InvalidOperationException($"Das Objekt '{MyObjectName}' ist nicht vom erwarteten Typ MongoRepository<T, TId>.");
                    }
                }
                else
                {
                    throw new InvalidOperationException($"Das Objekt '{MyObjectName}' ist nicht vorhanden.");
                }
            }
            else
            {
                throw new InvalidOperationException($"Das Objekt '{MyObjectName}' existiert nicht im Parent-Form.");
            }
        }
    }

    /// <summary>
    /// Writes MyObject into the form field, then calls FormFunctions.GetBoundValues on the form.
    /// The checks run on the value the field held before, so a null field throws before anything is
    /// written. InFill is held during the write and reset in finally, even when an exception is
    /// thrown.
    /// </summary>
    private void SetParentObject()
    {
        if (MyParentForm is Form form)
        {
            InFill = true;
            try
            {
            var field = form.GetType().GetField(MyObjectName);

            if (field != null)
            {
                var objectValue = field.GetValue(form);


                if (objectValue != null)
                {
                    var repoType = objectValue.GetType().BaseType;


                    while (repoType != null && !(repoType.IsGenericType && repoType.GetGenericTypeDefinition() == typeof(MongoEntity<>)))
                    {
                        repoType = repoType.BaseType;
                    }

                    if (repoType != null)
                    {
                        var field2 = form.GetType().GetField(MyObjectName);
                        field2.SetValue(form, MyObject);
                        FormFunctions.GetBoundValues(this.MyParentForm);

                    }
                    else
                    {
                        throw new InvalidOperationException($"Das Objekt '{MyObjectName}' ist nicht vom erwarteten Typ MongoRepository<T, TId>.");
                    }
                }
                else
                {
                    throw new InvalidOperationException($"Das Objekt '{MyObjectName}' ist nicht vorhanden.");
                }
            }
            else
            {
                throw new InvalidOperationException($"Das Objekt '{MyObjectName}' existiert nicht im Parent-Form.");
            }
            }
            finally
            {
                InFill = false;
            }
        }

    }


    /// <summary>
    /// Runs only when the form has the object field. The repository is taken from a property first
    /// and from a field when the property is missing or null. If neither gives a non-null value, it
    /// throws.
    /// </summary>
    private void GetRepositoryFromParent()
    {
        if (MyParentForm == null)
            return;

        if (MyParentForm.GetType().GetField(MyObjectName) != null)
        {
            var repoProperty = MyParentForm.GetType().GetProperty(MyRepositoryName);
            if (repoProperty != null)
            {
                MyRepository = repoProperty.GetValue(MyParentForm);
            }
            if (MyRepository == null)
            {
                var repoField = MyParentForm.GetType().GetField(MyRepositoryName);
                if (repoField != null)
                {
                    MyRepository = repoField.GetValue(MyParentForm);
                }
            }
            if (MyRepository == null)
            {
                throw new InvalidOperationException($"Das Repository '{MyRepositoryName}' existiert nicht im Parent-Form.");
            }
        }
    }

    /// <summary>
    /// Replaces the form's object with MyObject.Clone() and refreshes the bound values. Saving is
    /// left to the user, so the copy is stored only when save is pressed.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
        try
        {
            GetObjectFromParent();
            var objectType = MyObject.GetType();
            MyObject = MyObject.Clone();
            SetParentObject();
            FormFunctions.GetBoundValues(MyParentForm);

        }
        catch (Exception ex)
        {
            // The inner exception message is included because exceptions raised inside reflected
            // calls arrive wrapped.
            MessageBox.Show(ex.Message+" / "+ex.InnerException?.Message);
        }
    }
    
    /// <summary>
    /// Search order: first a BoundComboBox, then a BoundTextBox whose PropertyName or a data
    /// binding member equals the name, then any control named propertyName anywhere under Canvas.
    /// Returns null when nothing matches.
    /// </summary>
    public Control GetControlByPropertyName(string propertyName)
    {
        var cbx = this.Canvas.Controls.OfType<BoundComboBox>().FirstOrDefault(c =>
            c.PropertyName == propertyName ||
            c.DataBindings.Cast<System.Windows.Forms.Binding>().Any(b => b.BindingMemberInfo.BindingMember == propertyName));
        if (cbx != null)
        {
            return cbx;

        }
        var txt = this.Canvas.Controls.OfType<BoundTextBox>().FirstOrDefault(c =>
            c.PropertyName == propertyName ||
            c.DataBindings.Cast<System.Windows.Forms.Binding>().Any(b => b.BindingMemberInfo.BindingMember == propertyName));
        if (txt != null)
        {
            return txt;
        }
        return this.Canvas.Controls
            .Find(propertyName, true)
            .FirstOrDefault();
    }

    /// <summary>
    /// The timer is stopped and unhooked before it is disposed, so no Tick can reach a disposed
    /// control. The cache is cleared because it holds references to the combo boxes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Resize-Timer aufr?umen
            if (resizeTimer != null)
            {
                resizeTimer.Stop();
                resizeTimer.Tick -= ResizeTimer_Tick;
                resizeTimer.Dispose();
                resizeTimer = null;
            }
            
            // ComboBox-Breiten-Cache aufr?umen
            comboBoxWidthCache?.Clear();
            comboBoxWidthCache = null;
            
            // Andere Ressourcen freigeben
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The Click and Resize subscriptions made here are the ones FromObject and
    /// InitializeControls detach and attach again.
    /// </summary>
    private void InitializeComponent()
    {
        this.Canvas = new System.Windows.Forms.Panel();
        this.btnSave = new System.Windows.Forms.Button();
        this.btnNew = new System.Windows.Forms.Button();
        this.btnDelete = new System.Windows.Forms.Button();
        this.btnCopy = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // Canvas
        // 
        this.Canvas.Location = new System.Drawing.Point(3, 33);
        this.Canvas.Name = "Canvas";
        this.Canvas.Size = new System.Drawing.Size(805, 30);
        this.Canvas.TabIndex = 0;
        // 
        // btnSave
        // 
        this.btnSave.Location = new System.Drawing.Point(3, 3);
        this.btnSave.Name = "btnSave";
        this.btnSave.Size = new System.Drawing.Size(75, 23);
        this.btnSave.TabIndex = 2;
        this.btnSave.Text = "speichern";
        this.btnSave.UseVisualStyleBackColor = true;
        this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
        // 
        // btnNew
        // 
        this.btnNew.Location = new System.Drawing.Point(84, 3);
        this.btnNew.Name = "btnNew";
        this.btnNew.Size = new System.Drawing.Size(44, 23);
        this.btnNew.TabIndex = 3;
        this.btnNew.Text = "neu";
        this.btnNew.UseVisualStyleBackColor = true;
        this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
        // 
        // btnDelete
        // 
        this.btnDelete.Location = new System.Drawing.Point(134, 4);
        this.btnDelete.Name = "btnDelete";
        this.btnDelete.Size = new System.Drawing.Size(70, 23);
        this.btnDelete.TabIndex = 4;
        this.btnDelete.Text = "löschen";
        this.btnDelete.UseVisualStyleBackColor = true;
        this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
        // 
        // btnCopy
        // 
        this.btnCopy.Location = new System.Drawing.Point(210, 4);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new System.Drawing.Size(70, 23);
        this.btnCopy.TabIndex = 5;
        this.btnCopy.Text = "kopieren";
        this.btnCopy.UseVisualStyleBackColor = true;
        this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
        // 
        // BoundPanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.Controls.Add(this.btnCopy);
        this.Controls.Add(this.btnDelete);
        this.Controls.Add(this.btnNew);
        this.Controls.Add(this.btnSave);
        this.Controls.Add(this.Canvas);
        this.Name = "BoundPanel";
        this.Size = new System.Drawing.Size(811, 80);
        this.Load += new System.EventHandler(this.BoundPanel_Load);
        this.Resize += new System.EventHandler(this.ResizeMe);
        this.ResumeLayout(false);
    }
}
