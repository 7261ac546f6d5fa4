/*
 * Draws and drives a selection frame over a CustomCanvas. A single Grid child holds a border, a
 * rotate thumb, four corner resize thumbs and four action icons: clone or group, delete, menu and
 * layer. Mouse drags, thumb drags and touch manipulation all change the selected children, meaning
 * those whose ShowSelectedProperty is true, through TranlateElements, ScaleElements and
 * RotateElements, and each of these moves or reshapes the grid along with the elements. Each
 * gesture calls SaveState on the canvas when it starts, and a gesture that ends with isModify
 * still false calls BackState. ArrangeOverride refits the frame to the selection in the grid's
 * rotated frame and, after a short delay, paints dashed outlines for each element or each group.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace GarvoRo
{
    /// <summary>
    /// Adorner whose only visual child is gridSelect; GetVisualChild and VisualChildrenCount expose
    /// that one grid, and ArrangeOverride positions it on the adorned canvas.
    /// </summary>
    class SelectedAdorner : Adorner
    {
        /// <summary>
        /// Handlers and ArrangeOverride look up its children by index, so the Add order in the
        /// constructor fixes their meaning: 0 wide hit band, 1 visible border and outline fill, 2
        /// stem line, 3 rotate thumb, 4 to 7 corner thumbs clockwise from top-left, 8 clone or
        /// group icon, 9 delete, 10 menu, 11 layer.
        /// </summary>
        public Grid gridSelect = new Grid();
        /// <summary>
        /// Centre of the grid in canvas coordinates, captured when a rotate drag starts and used as
        /// the pivot for every later DragDelta of that drag.
        /// </summary>
        private Point centerPoint;
        /// <summary>
        /// Vector from centerPoint to the pointer at the previous rotate step; each DragDelta
        /// measures its angle against this and then replaces it, so rotation is applied in
        /// increments.
        /// </summary>
        private Vector startVector;
        private Point startPoint;
        /// <summary>
        /// Pointer position at mouse-down, already passed through the grid's rotation; (-1, -1)
        /// marks that no mouse drag is in progress, and mouse-move and mouse-up check for it.
        /// </summary>
        private Point orgPt = new Point(-1, -1);
        private Point testPt = new Point(0, 0); 
        /// <summary>
        /// Set by the translate, scale and rotate helpers when they actually change something; a
        /// gesture that ends with it still false calls BackState on the canvas.
        /// </summary>
        bool isModify = false;
        /// <summary>
        /// Click handler currently attached to the Edit menu item, kept so that ContextMenu_Opened
        /// can detach it before attaching a fresh one bound to the current selection.
        /// </summary>
        private RoutedEventHandler editHandler;
        public SelectedAdorner(CustomCanvas adornedElement) : base(adornedElement)
        {
            // The grid must be registered as a visual child before GetVisualChild returns it,
            // otherwise it would not take part in rendering or hit testing.
            AddVisualChild(gridSelect);

            gridSelect.Cursor = System.Windows.Input.Cursors.ScrollAll;
            // Builds a thumb template made of one filled rectangle; because the template sets its
            // own fill, the thumbs below draw in that light blue whatever their Background says.
            FrameworkElementFactory factory1 = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
            factory1.SetValue(System.Windows.Shapes.Rectangle.FillProperty, new SolidColorBrush(Color.FromRgb(0xb2, 0xcb, 0xff)));
            factory1.SetValue(System.Windows.Shapes.Rectangle.StrokeProperty, new SolidColorBrush(Color.FromRgb(0xb2, 0xcb, 0xff)));
            factory1.SetValue(System.Windows.Shapes.Rectangle.StrokeThicknessProperty, 1.0);
            var myThumbTemplate = new ControlTemplate(typeof(Thumb)) { VisualTree = factory1 };
            // Child 0 is a 12-pixel stroke with alpha 1, almost invisible, reaching 6 pixels past
            // each edge, so the pointer can grab the frame slightly outside its visible border.
            gridSelect.Children.Add(new Rectangle() { StrokeThickness = 12, Cursor = System.Windows.Input.Cursors.ScrollAll, Margin = new Thickness(-6, -6, -6, -6), Stroke = new SolidColorBrush(Color.FromArgb(1, 0xb2, 0xcb, 0xff)) });
            // Child 1 is the visible 1-pixel border; ArrangeOverride later sets its Fill to the
            // dashed outline drawing, and touch manipulation is enabled on it.
            gridSelect.Children.Add(new Rectangle() { StrokeThickness = 1, Cursor = System.Windows.Input.Cursors.ScrollAll, Margin = new Thickness(-2, -2, -2, -2), Stroke = new SolidColorBrush(Color.FromRgb(0xb2, 0xcb, 0xff)) });
            // Child 2 is a 25-pixel vertical stem above the top centre that links the frame to the
            // rotate thumb.
            gridSelect.Children.Add(new Line() { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Top, StrokeThickness = 2, Margin = new Thickness(0, -25, 0, 0), X1 = 0, X2 = 0, Y1 = 0, Y2 = 25, Stroke = new SolidColorBrush(Color.FromRgb(0xb2, 0xcb, 0xff)) });
            // Child 3 is the rotate thumb at the end of the stem; Grid_DragStarted and
            // Grid_DragDelta recognise it by reference.
            gridSelect.Children.Add(new Thumb() { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Top, Cursor = System.Windows.Input.Cursors.ScrollWE, Margin = new Thickness(0, -25, 0, 0), Background = Brushes.Red, Width = 10, Height = 10, Template = myThumbTemplate });
            // Children 4 to 7 are resize thumbs centred on the corners by their -5 margins, added
            // top-left, top-right, bottom-right, bottom-left; Grid_DragDelta picks the opposite
            // anchor corner from this order.
            gridSelect.Children.Add(new Thumb() { HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Top, Cursor = System.Windows.Input.Cursors.SizeNWSE, Margin = new Thickness(-5, -5, 0, 0), Background = Brushes.Red, Width = 10, Height = 10, Template = myThumbTemplate });
            gridSelect.Children.Add(new Thumb() { HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Top, Cursor = System.Windows.Input.Cursors.SizeNESW, Margin = new Thickness(0, -5, -5, 0), Background = Brushes.Red, Width = 10, Height = 10, Template = myThumbTemplate });
            gridSelect.Children.Add(new Thumb() { HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom, Cursor = System.Windows.Input.Cursors.SizeNWSE, Margin = new Thickness(0, 0, -5, -5), Background = Brushes.Red, Width = 10, Height = 10, Template = myThumbTemplate });
            gridSelect.Children.Add(new Thumb() { HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Bottom, Cursor = System.Windows.Input.Cursors.SizeNESW, Margin = new Thickness(-5, 0, 0, -5), Background = Brushes.Red, Width = 10, Height = 10, Template = myThumbTemplate });

            // Children 8 to 11 are 32-pixel icons set 10 pixels outside each corner by their -42
            // margins: 8 top-left clone or group, 9 bottom-right delete, 10 top-right menu, 11
            // bottom-left layer.
            gridSelect.Children.Add(new Image() { Cursor = Cursors.Hand, Margin = new Thickness(-42, -42, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Top, Width = 32, Height = 32, Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_clone.png", UriKind.Relative)) });
            gridSelect.Children.Add(new Image() { Cursor = Cursors.Hand, Margin = new Thickness(0, 0, -42, -42), HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom, Width = 32, Height = 32, Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_delete.png", UriKind.Relative)) });
            gridSelect.Children.Add(new Image() { Cursor = Cursors.Hand, Margin = new Thickness(0, -42, -42, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Top, Width = 32, Height = 32, Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_Menu.png", UriKind.Relative)) });
            gridSelect.Children.Add(new Image() { Cursor = Cursors.Hand, Margin = new Thickness(-42, 0, 0, -42), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Bottom, Width = 32, Height = 32, Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_Layer.png", UriKind.Relative)) });

            // Thumb drag events bubble up to the grid, so these two handlers serve all five thumbs
            // and tell them apart by e.Source.
            gridSelect.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Grid_DragDelta));
            gridSelect.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(Grid_DragStarted));
            (gridSelect.Children[8] as Image).MouseLeftButtonDown += Group_MouseLeftButtonDown;
            (gridSelect.Children[9] as Image).MouseLeftButtonDown += Delet_MouseLeftButtonDown;
            // The menu has exactly two items: index 0 is filled with recognition results and index
            // 1 is the edit item; both start disabled and ContextMenu_Opened enables them when the
            // selection fits.
            ContextMenu menu = new ContextMenu();
            menu.Opened += ContextMenu_Opened;
            MenuItem item = new MenuItem() { Header = "转换", IsEnabled = false , Icon = new Image() { Width = 16, Height = 16, Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_change.png", UriKind.RelativeOrAbsolute)) } };
            menu.Items.Add(item);
            item = new MenuItem() { Header = "编辑", IsEnabled = false };
            item.Click += Edit_Click;
            menu.Items.Add(item);
            (gridSelect.Children[10] as Image).ContextMenu = menu;
            // A left click on the menu icon opens its context menu, which otherwise would only
            // open on a right click.
            gridSelect.Children[10].MouseLeftButtonDown += Menu_MouseLeftButtonDown;
            gridSelect.Children[11].MouseLeftButtonDown += Layer_MouseLeftButtonDown;
            // These grid-level mouse handlers drive plain dragging; the icons and thumbs mark
            // their own events handled, so they do not also start a drag.
            gridSelect.MouseLeftButtonDown += SelectElem_MouseLeftButtonDown;
            gridSelect.MouseMove += SelectElem_MouseMove;
            gridSelect.MouseLeftButtonUp += SelectElem_MouseLeftButtonUp;

            // One pass over the selection works out two things: whether all selected elements
            // share the same first group key, and whether they share a rotation angle for the
            // frame.
            double angle = 0;
            // AngleType 0 means no selected element has been seen yet, 1 means every one seen so
            // far has the same angle, and 2 means the angles differ, in which case the frame angle
            // is 0.
            int AngleType = 0;
            bool State = true;
            // tp is -2 before any selected element, -1 once an ungrouped element is seen, and
            // otherwise the first key of the element's Grouped collection; State turns false as
            // soon as two keys differ or grouped and ungrouped elements are mixed.
            int tp = -2;
            int sumSeled = 0;
            foreach (FrameworkElement tmp in adornedElement.Children)
            {
                if ((bool)tmp.GetValue(CustomCanvas.ShowSelectedProperty))
                {
                    sumSeled += 1;
                   if (CustomCanvas.GetGrouped(tmp).Count > 0)
                    {
                        // A grouped element whose first key differs from the previous element's,
                        // or that follows an ungrouped one, makes the selection mixed.
                        if (tp != -2 && CustomCanvas.GetGrouped(tmp)[0] != tp)
                        {
                            State = false;
                           
                        }
                        tp = CustomCanvas.GetGrouped(tmp)[0];
                        
                    }
                    else
                    {
                        // An ungrouped element that follows a grouped one makes the selection
                        // mixed; several ungrouped elements keep State true with tp at -1.
                        if (tp != -2  && tp != -1)
                        {
                            State = false;
                           
                        }
                        tp = -1;
                      
                    }
                    // Once the angles are known to differ, later elements are no longer compared.
                    if (AngleType != 2)
                    {
                        if (tmp.RenderTransform is RotateTransform)
                        {
                            // Example: two elements both rotated by 30 keep AngleType 1 and angle
                            // 30; if a third is rotated by 45, AngleType becomes 2 and angle falls
                            // back to 0.
                            if (AngleType == 0 || angle == (tmp.RenderTransform as RotateTransform).Angle)
                            {
                                angle = (tmp.RenderTransform as RotateTransform).Angle;
                                AngleType = 1;
                            }
                            else
                            {
                                angle = 0;
                                AngleType = 2;
                            }
                        }
                        else
                        {
                            // An element without a RotateTransform counts as angle 0, so it only
                            // agrees with earlier elements that were also at 0.
                            if (AngleType == 0 || angle == 0)
                            {
                                AngleType = 1;
                                angle = 0;
                            }
                            else
                            {
                                AngleType = 2;
                            }
                            angle = 0;
                        }
                    }
                }
            }
            // With several selected elements that all share one group key, icon 8 becomes ungroup;
            // with several elements that are mixed or all ungrouped it becomes group; with one
            // element it stays the clone icon.
            if (State && sumSeled > 1 && tp != -1)
            {
                (gridSelect.Children[8] as Image).Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_ungroup.png", UriKind.Relative));                
            }
            else if (sumSeled > 1)
            {
                if (!State || tp == -1)
                {
                    (gridSelect.Children[8] as Image).Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_group.png", UriKind.Relative));                    
                }             
            }
            (gridSelect.Children[1] as Rectangle).IsManipulationEnabled = true;
            gridSelect.ManipulationDelta += GridSelect_ManipulationDelta;
            gridSelect.ManipulationStarting += GridSelect_ManipulationStarting;
            gridSelect.ManipulationCompleted += GridSelect_ManipulationCompleted;

            // The frame starts rotated by the common angle found above, or by 0 when the selected
            // elements disagree.
            gridSelect.RenderTransform = new RotateTransform(angle);

            // Loaded marks a lone selected element as masked; see SelectedAdorner_Loaded.
            gridSelect.Loaded += SelectedAdorner_Loaded;
        }

        /// <summary>
        /// Ends a touch gesture: when no delta changed anything, the state saved in
        /// GridSelect_ManipulationStarting is handed back through BackState, then the flag is reset
        /// for the next gesture.
        /// </summary>
        private void GridSelect_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            //触摸屏幕没有滚落无变化， 进行撤销状态操作
            if (!isModify) //每次撤销前要确保撤销状态
            {
                (AdornedElement as CustomCanvas).BackState();
            }
            isModify = false;
            e.Handled = true;                     
        }

        /// <summary>
        /// Prepares a touch gesture the same way a rotate drag does: deltas are reported relative
        /// to the canvas, every selected element and the grid get a RotateTransform centred on
        /// themselves, and the canvas state is saved before anything changes.
        /// </summary>
        private void GridSelect_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Reporting deltas relative to the canvas rather than the moving grid keeps
            // translations from feeding back into themselves as the grid moves.
            e.ManipulationContainer = AdornedElement;
            var adornedCanvas = AdornedElement as CustomCanvas;
            if (adornedCanvas == null)
                return;
            startPoint = Mouse.GetPosition(adornedCanvas);
            foreach (var item in adornedCanvas.Children.Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty)))
            {
                if (!(item.RenderTransform is RotateTransform))
                {
                    // RotateElements adds to the existing Angle, so every selected element needs a
                    // RotateTransform about its centre before the first rotation delta arrives.
                    item.RenderTransform = new RotateTransform(0, item.RenderSize.Width / 2, item.RenderSize.Height / 2);
                }
                else
                {
                    RotateTransform rt = (item.RenderTransform as RotateTransform);
                    rt.CenterX = item.RenderSize.Width / 2;
                    rt.CenterY = item.RenderSize.Height / 2;
                }
            }
            if (!(gridSelect.RenderTransform is RotateTransform))
            {
                gridSelect.RenderTransform = new RotateTransform(0, gridSelect.Width / 2, gridSelect.Height / 2);
            }
            else
            {
                RotateTransform rt = (gridSelect.RenderTransform as RotateTransform);
                rt.CenterX = gridSelect.Width / 2;
                rt.CenterY = gridSelect.Height / 2;
            }
            // Saved once per gesture; GridSelect_ManipulationCompleted reverts it with BackState
            // if the gesture made no change.
            adornedCanvas.SaveState();
            e.Handled = true;
        }

        /// <summary>
        /// Applies one touch delta in the order scale, rotate, translate, then refits the frame,
        /// stopping inertia once the frame leaves the canvas.
        /// </summary>
        private void GridSelect_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Only Scale.X is read and it is used for both axes, so pinching scales uniformly
            // about the frame centre.
            if (e.DeltaManipulation.Scale.X != 1)
            {
                var adornedCanvas = AdornedElement as CustomCanvas;
                Point orgPt = gridSelect.TranslatePoint(new Point(0, 0), adornedCanvas);
                // The shift moves the origin by half the size change along the diagonal, keeping
                // the centre in place; for a diagonal of (100, 50) and scale 1.2 the shift is
                // (100, 50) * -0.2 / 2 = (-10, -5).
                Vector deltVector = (gridSelect.TranslatePoint(new Point(gridSelect.Width, gridSelect.Height), adornedCanvas) - orgPt) * (1 - e.DeltaManipulation.Scale.X) / 2;
                gridSelect.Height = (e.DeltaManipulation.Scale.X) * gridSelect.Height;
                gridSelect.Width = (e.DeltaManipulation.Scale.X) * gridSelect.Width;
                // The grid size is updated before ScaleElements, which reads the grid axes for
                // direction only, so the new size does not distort the element scaling.
                ScaleElements(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.X, deltVector);
            }

            if (e.DeltaManipulation.Rotation != 0)
            {
                this.RotateElements(e.DeltaManipulation.Rotation);
            }

            if (e.DeltaManipulation.Translation.X != 0 || e.DeltaManipulation.Translation.Y != 0)
            {
                this.TranlateElements(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);
            }

            // The rotated bounds of the frame are compared with the container's own size; during
            // inertia, leaving that area ends the gesture with Complete.
            Rect containingRect = new Rect(((FrameworkElement)e.ManipulationContainer).RenderSize);
            Rect shapeBounds = gridSelect.RenderTransform.TransformBounds(new Rect(gridSelect.RenderSize));

            if (e.IsInertial && !containingRect.Contains(shapeBounds))
            {
                e.Complete();
            }
            // ArrangeOverride is called directly so the frame is refitted to the moved elements
            // within the same delta.
            this.ArrangeOverride(new Size(gridSelect.Width, gridSelect.Height));
            e.Handled = true ;
        }

        /// <summary>
        /// Enables the context-menu items that fit the current selection: handwriting recognition
        /// when every selected element is named Polyline, or editing when exactly one element named
        /// Text is selected.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            CustomCanvas theCanvas = AdornedElement as CustomCanvas;
            FrameworkElement[] seledEl = (theCanvas.Children.Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty))).ToArray();
            // True only when every selected element has the name Polyline; the recognition branch
            // is taken in that case.
            if (seledEl.Count() == seledEl.Where(x => x.Name == "Polyline").Count())
            {
                StrokeCollection allStroke = new StrokeCollection();
                StylusPointCollection stylus = new StylusPointCollection();
                foreach (FrameworkElement fe in seledEl)
                {
                    Polyline pline = fe as Polyline;
                    if (pline != null)
                    {
                        // The polyline points are local to the element, so adding its Canvas left
                        // and top turns them into canvas coordinates, letting strokes from several
                        // polylines line up as one drawing.
                        double shilft0 = Canvas.GetLeft(pline);
                        double shilft1 = Canvas.GetTop(pline);
                        allStroke.Add(new Stroke(new StylusPointCollection(pline.Points.Select(x => new Point(x.X + shilft0, x.Y + shilft1)))));
                    }
                }
                using (InkAnalyzer analyzer = new InkAnalyzer())
                {
                    // All strokes are added as handwriting with the same language identifier
                    // before Analyze runs, so the results are read as written text.
                    analyzer.AddStrokes(allStroke , 2052);
                    analyzer.SetStrokesLanguageId(allStroke, 2052);
                    analyzer.SetStrokesType(allStroke, StrokeType.Writing);
                    AnalysisStatus status = analyzer.Analyze();
                    MenuItem changemenu = menu.Items[0] as MenuItem;
                    // The recognition submenu is rebuilt on every opening so it never shows
                    // alternates from an earlier selection.
                    changemenu.Items.Clear();
                    if (status.Successful)
                    {
                        for (int i = 0; i < analyzer.GetAlternates().Count; i++)
                        {
                            string recognizedText = analyzer.GetAlternates()[i].RecognizedString;//单个字符
                            // Only alternates that are exactly one character long become menu
                            // entries; longer strings are skipped.
                            if (recognizedText.Length == 1)
                            {
                                MenuItem alternateWordItem0 = new MenuItem() { Header = recognizedText };
                                // The click handler captures seledEl, so it replaces the elements
                                // that were selected when the menu opened, not whatever is
                                // selected at click time.
                                alternateWordItem0.Click += (s, er) =>
                                {
                                    MenuItem alternateWordItem = s as MenuItem;
                                    // The union of the selected elements' unrotated Canvas
                                    // rectangles gives the position and size of the replacement
                                    // TextBox.
                                    double deltX = seledEl.Min(x => Canvas.GetLeft(x));
                                    double deltY = seledEl.Min(x => Canvas.GetTop(x));
                                    double maxRight = seledEl.Max(x => Canvas.GetLeft(x) + x.ActualWidth);
                                    double maxBottom = seledEl.Max(x => Canvas.GetTop(x) + x.ActualHeight);
                                    foreach (FrameworkElement fe in seledEl)
                                    {
                                        theCanvas.Children.Remove(fe);
                                    }
                                    // The TextBox is created at the union size and takes the
                                    // canvas's current stroke colour with a transparent fill.
                                    TextBox tb = FrameElHelper.CreateText(new DrawingAttribute() { Width = maxRight - deltX, Height = maxBottom - deltY, StrokeColor = theCanvas.drawAttribute.StrokeColor, FillColor = Colors.Transparent, Opacity = 1 });
                                    tb.Text = alternateWordItem.Header.ToString();
                                    Canvas.SetLeft(tb, deltX);
                                    Canvas.SetTop(tb, deltY);
                                    theCanvas.Children.Add(tb);
                                    // Font size is set from the box height minus vertical padding
                                    // so the character fills the area; Width and Height are then
                                    // set to NaN so the box sizes itself to that text.
                                    tb.FontSize = tb.Height - tb.Padding.Top - tb.Padding.Bottom;
                                    tb.Focusable = false;
                                    tb.Height = double.NaN;
                                    tb.Width = double.NaN;
                                    tb.BorderBrush = null;
                                    // The selection frame removes itself, since the elements it
                                    // surrounded no longer exist.
                                    AdornerLayer.GetAdornerLayer(theCanvas).Remove(this);
                                    e.Handled = true;
                                };
                                changemenu.Items.Add(alternateWordItem0);
                            }
                        }
                    }
                    // The recognition item is enabled only when at least one single-character
                    // alternate was found, including when analysis failed.
                    changemenu.IsEnabled = changemenu.Items.Count > 0;

                }
            }
            else if (seledEl.Count() == 1)
            {
                // The edit item is enabled only for a single selected element named Text.
                if (seledEl.Where(x => x.Name == "Text").Count() == 1)
                {
                    MenuItem editmenu = menu.Items[1] as MenuItem;
                    // Removing the previous handler first keeps repeated openings from stacking
                    // handlers that would each fire on one click.
                    if (editHandler != null)
                    {
                        editmenu.Click -= editHandler;
                    }
                    editHandler = (s, er) =>
                    {
                        // Editing is started by removing the frame and raising a right-button
                        // MouseUp on the text element, so the element's own MouseUp handling runs
                        // as if it had been right-clicked.
                        AdornerLayer.GetAdornerLayer(theCanvas).Remove(this);
                        seledEl.FirstOrDefault()?.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice ,0,MouseButton.Right) { RoutedEvent = Mouse.MouseUpEvent });
                        e.Handled = true;
                    };
                    editmenu.Click += editHandler;
                    editmenu.IsEnabled = true;
                }             
            }

        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When exactly one element is selected, it is marked with ShowMaskedProperty once the
        /// frame has loaded; RotateElements later refreshes adorners on such masked elements.
        /// </summary>
        private void SelectedAdorner_Loaded(object sender, RoutedEventArgs e)
        {
            IEnumerable<FrameworkElement> sss = (((this.AdornedElement as Canvas).Children).Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty)));
            if (sss.Count() == 1)
            {
                sss.First().SetValue(CustomCanvas.ShowMaskedProperty, true);
            }
        }

        /// <summary>
        /// Brings the selection in front of the unselected elements it overlaps by raising the
        /// ZIndex of every selected element by the same amount, so their order among themselves is
        /// kept.
        /// </summary>
        private void Layer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            List<UIElement> lsResult = new List<UIElement>();
            // The hit-test callback walks up from each visual hit to the ancestor whose parent is
            // the adorned canvas, so hits on inner parts count as their direct canvas child, and
            // each child is added once.
            HitTestResultCallback hitRes = el =>
            {
                Visual tmp = el.VisualHit as Visual;
                Visual tmp1;
                while (tmp != null)
                {
                    tmp1 = VisualTreeHelper.GetParent(tmp) as Visual;
                    if (tmp1 == AdornedElement && !lsResult.Contains(tmp))
                    {
                        lsResult.Add(tmp as UIElement);
                        break;
                    }
                    tmp = tmp1;
                }
                return HitTestResultBehavior.Continue;
            };
            // A closed polyline through the frame's four corners in canvas coordinates, rotation
            // included, serves as the geometry for the hit test.
            Polyline pl = new Polyline();
            Point p1 = gridSelect.TranslatePoint(new Point(0, 0), AdornedElement);
            Point p2 = gridSelect.TranslatePoint(new Point(gridSelect.Width, 0), AdornedElement);
            Point p3 = gridSelect.TranslatePoint(new Point(gridSelect.Width, gridSelect.Height), AdornedElement);
            Point p4 = gridSelect.TranslatePoint(new Point(0, gridSelect.Height), AdornedElement);
            pl.Points.Add(p1);
            pl.Points.Add(p2);
            pl.Points.Add(p3);
            pl.Points.Add(p4);
            pl.Points.Add(p1);
            pl.Arrange(new Rect(gridSelect.RenderSize));
            try
            {
                // The geometry hit test finds every canvas child touching the rotated frame area;
                // if it throws, the catch falls back to testing each child's unrotated Canvas
                // rectangle against the polyline's bounds.
                VisualTreeHelper.HitTest((Visual)AdornedElement, null, hitRes, new GeometryHitTestParameters(pl.RenderedGeometry));
            }
            catch
            {
                foreach(FrameworkElement tmp in (AdornedElement as Canvas).Children)
                {
                    Rect re = new Rect(Canvas.GetLeft(tmp), Canvas.GetTop(tmp), tmp.ActualWidth, tmp.ActualHeight);
                    if (pl.RenderedGeometry.Bounds.IntersectsWith(re))
                    {
                        lsResult.Add(tmp);
                    }
                }
            }
            // orgObj holds the overlapping elements that are not selected; when there are none,
            // nothing needs to move and no state is saved.
            IEnumerable<UIElement> orgObj = lsResult.Where(x => !(bool)x.GetValue(CustomCanvas.ShowSelectedProperty));
            if (orgObj.Count() == 0)
                return;
            IEnumerable<UIElement> forset = lsResult.Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty));
            // Example: the unselected elements reach ZIndex 5 and the lowest selected one is 3, so
            // diff is 2 and becomes 3 after the increment, lifting the selected range to start at
            // 6, just above 5.
            int diff = orgObj.Max(x => Panel.GetZIndex(x)) - forset.Min(x => Panel.GetZIndex(x));
            // A negative difference means every selected element is already above every
            // overlapping unselected one.
            if (diff < 0)
                return;
            ++diff;
            (AdornedElement as CustomCanvas).SaveState();
            foreach (UIElement fe in forset)
            {
                Panel.SetZIndex(fe, Panel.GetZIndex(fe) + diff);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens the menu icon's context menu on a left click; marking the event handled keeps the
        /// grid from starting a mouse drag.
        /// </summary>
        private void Menu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((sender as FrameworkElement).ContextMenu).IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Deletes every selected element after saving the canvas state; the arrange pass that
        /// follows finds nothing selected and collapses the frame.
        /// </summary>
        private void Delet_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CustomCanvas theCanvas = AdornedElement as CustomCanvas;
            FrameworkElement[] seledEl = (theCanvas.Children.Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty))).ToArray();
            (AdornedElement as CustomCanvas).SaveState();
            foreach (FrameworkElement fe in seledEl)
            {
                theCanvas.Children.Remove(fe);
            }
            // Requests a new arrange so ArrangeOverride runs against the emptied selection.
            this.InvalidateArrange();
            e.Handled = true;
        }

        /// <summary>
        /// Handles icon 8, which groups, ungroups or clones depending on the selection, using the
        /// same key check as the constructor.
        /// </summary>
        private void Group_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CustomCanvas theCanvas = AdornedElement as CustomCanvas;
            IEnumerable<FrameworkElement> seledEl = (theCanvas.Children.Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty)));
            // State and tp mean the same as in the constructor: State stays true while every
            // selected element has the same first group key, or all are ungrouped, in which case
            // tp is -1.
            bool State = true;
            int tp = -2;
            foreach (FrameworkElement tmp in seledEl)
            {
                if (CustomCanvas.GetGrouped(tmp).Count > 0)
                {
                    if (tp != -2 && CustomCanvas.GetGrouped(tmp)[0] != tp)
                    {
                        State = false;                        
                    }
                    tp = CustomCanvas.GetGrouped(tmp)[0];                    
                }
                else
                {
                    if (tp != -2 && tp != -1)
                    {
                        State = false;                        
                    }
                    tp = -1;                    
                }
            }
            (AdornedElement as CustomCanvas).SaveState();
            // Marking the event handled keeps the grid's mouse handlers from starting a drag from
            // this click.
            e.Handled = true;
            // Several elements that all share one group key are ungrouped by removing that first
            // key from each, which exposes any outer key they had, and the icon changes to group.
            if (State && seledEl.Count() >1 && tp != -1)
            {
                foreach (FrameworkElement tmp in seledEl)
                {
                    CustomCanvas.GetGrouped(tmp).RemoveAt(0);
                }
                (gridSelect.Children[8] as Image).Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_group.png", UriKind.Relative));                
            }
            else
            {
                // With more than one element, a selection that is not a single shared group always
                // takes this branch and returns, so the clone path below is reached only when one
                // element or none is selected.
                if (seledEl.Count() >1 )
                {
                    if (!State || tp == -1)
                    {
                        // A new group key in the range 0 to 9999 is pushed to the front of each
                        // element's Grouped collection, so groups nest and the front key is the
                        // outermost group.
                        int key = (new Random()).Next(10000);
                        foreach (FrameworkElement tmp in seledEl)
                        {
                            // An element with an empty collection gets its own new Int32Collection
                            // before the key is inserted.
                            if (CustomCanvas.GetGrouped(tmp).Count == 0)
                            {
                                CustomCanvas.SetGrouped(tmp, new Int32Collection());
                            }
                            CustomCanvas.GetGrouped(tmp).Insert(0, key);
                        }
                        (gridSelect.Children[8] as Image).Source = new BitmapImage(new Uri("/GarvoRo;component/image/vg_ungroup.png", UriKind.Relative));                        
                        InvalidateVisual();
                        return;
                    }
                }
                FrameworkElement firstfe = seledEl.FirstOrDefault();
                {
                    // The first selected element is cloned by writing it to XAML and parsing it
                    // back, which copies its serialisable properties, including attached Canvas
                    // positions, into a new element.
                    FrameworkElement newObject = XamlReader.Parse(XamlWriter.Save(firstfe)) as FrameworkElement;
                    theCanvas.Children.Add(newObject);
                    // The copy is offset by 25 pixels right and down, or left and up on an axis
                    // where that would pass the canvas edge; for example, at Left 390 on a
                    // 400-wide canvas it moves to 365.
                    if (theCanvas.ActualWidth < Canvas.GetLeft(newObject) + 25)
                    {
                        Canvas.SetLeft(newObject, Canvas.GetLeft(newObject) - 25);
                    }
                    else
                    {
                        Canvas.SetLeft(newObject, Canvas.GetLeft(newObject) + 25);
                    }
                    if (theCanvas.ActualHeight < Canvas.GetTop(newObject) + 25)
                    {
                        Canvas.SetTop(newObject, Canvas.GetTop(newObject) - 25);
                    }
                    else
                    {
                        Canvas.SetTop(newObject, Canvas.GetTop(newObject) + 25);
                    }
                    // Only the original is deselected, so the copy stays selected and becomes what
                    // the frame surrounds.
                    firstfe.SetValue(CustomCanvas.ShowSelectedProperty, false);
                    
                }
 
            }
           InvalidateVisual();

        }

        /// <summary>
        /// 在招待控制的起始点准备记录转移 和转角信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
         void Grid_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Begins any thumb drag by recording the pointer and saving the canvas state; for the
            // rotate thumb it also sets up the pivot and makes every rotation centre on its own
            // element.
            CustomCanvas adornedCanvas = AdornedElement as CustomCanvas;
            if (adornedCanvas == null)
                return;

            startPoint = Mouse.GetPosition(adornedCanvas);
            // Only the rotate thumb needs rotation setup; the corner thumbs work only from the
            // positions read in each DragDelta.
            if (e.Source == gridSelect.Children[3])
            {
                foreach (FrameworkElement item in adornedCanvas.Children.Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty)))
                {
                    if (!(item.RenderTransform is RotateTransform))
                    {
                        // RotateElements adds to the existing Angle, so every selected element
                        // needs a RotateTransform about its own centre before rotating.
                        item.RenderTransform = new RotateTransform(0, item.RenderSize.Width / 2, item.RenderSize.Height / 2);
                        
                    }
                    else
                    {
                        RotateTransform rt = (item.RenderTransform as RotateTransform);
                        rt.CenterX = item.RenderSize.Width / 2;
                        rt.CenterY = item.RenderSize.Height / 2;
                      
                    }
                }
                // The pivot is the grid centre in canvas coordinates, and startVector is the first
                // radius that later pointer positions are measured against.
                centerPoint = gridSelect.TranslatePoint(new Point(gridSelect.Width / 2, gridSelect.Height / 2), adornedCanvas);
                startVector = startPoint - centerPoint;

                // The grid's own rotation is also centred so that ArrangeOverride and the rotated
                // frame stay aligned with the elements.
                if (!(gridSelect.RenderTransform is RotateTransform))
                {
                    gridSelect.RenderTransform = new RotateTransform(0, gridSelect.Width / 2, gridSelect.Height / 2);
                }
                else
                {
                    RotateTransform rt = (gridSelect.RenderTransform as RotateTransform);
                    rt.CenterX = gridSelect.Width / 2;
                    rt.CenterY = gridSelect.Height / 2;
                }

            }
            // Saved for every thumb drag, including resize drags.
            adornedCanvas.SaveState();
            e.Handled = true;
        }

        /// <summary>
        /// Ends a mouse drag: when the press moved nothing, the state saved on mouse-down is handed
        /// back through BackState, then capture is released and the press marker and flag are
        /// reset.
        /// </summary>
        private void SelectElem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)       
        {
            //点击动作内没有任何执行操作， 进行撤销状态操作
            if (!isModify && orgPt.X != -1 && orgPt.Y != -1) //每次撤销前要确保撤销状态
            {
                (AdornedElement as CustomCanvas).BackState();
            }
            (e.OriginalSource as FrameworkElement).ReleaseMouseCapture ();
            // Resetting orgPt to (-1, -1) stops later mouse moves without a new press from moving
            // anything.
            orgPt = new Point(-1, -1);
            isModify = false;
            e.Handled =true;
        }

        /// <summary>
        /// Moves the selection while the left button is held after a press on the frame.
        /// </summary>
        private void SelectElem_MouseMove(object sender, MouseEventArgs e)
        {              
            if (e.LeftButton == MouseButtonState.Pressed && orgPt.X != -1 && orgPt.Y != -1)
            {               
                FrameworkElement feSend = e.OriginalSource as FrameworkElement;
                // The pointer position relative to the pressed part is passed through the grid's
                // rotation so it matches orgPt; because the grid moves by the same delta, the
                // pressed part keeps its place under the pointer and orgPt can stay fixed for the
                // whole drag.
                Point p = gridSelect.RenderTransform.Transform(e.GetPosition(feSend));
                if (p != orgPt)
                {            
                    // Example: with orgPt (10, 10) and the pointer now reading (14, 7), the
                    // selection and frame move by (4, -3).
                    this.TranlateElements(p.X - orgPt.X, p.Y - orgPt.Y);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Starts a mouse drag on any part of the frame; capture keeps move and up events coming
        /// even when the pointer leaves the pressed element.
        /// </summary>
        private void SelectElem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (e.OriginalSource as FrameworkElement).CaptureMouse();
            orgPt = gridSelect.RenderTransform.Transform(e.GetPosition(e.OriginalSource as FrameworkElement));
            isModify = false;
            (AdornedElement as CustomCanvas).SaveState();
            e.Handled = true;         
        }

        /// <summary>
        /// Moves every selected element and the grid by the same canvas offset; a zero offset
        /// returns without setting isModify.
        /// </summary>
        private void TranlateElements(double deltX, double deltY)
        {
            if (deltX != 0 || deltY != 0)
            {
                this.isModify = true;
            }
            else
            {
                return;
            }        
            IEnumerable<FrameworkElement> seledEl = ((this.AdornedElement as Canvas).Children).Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty));
            foreach (FrameworkElement item in seledEl)
            {
                double top = Canvas.GetTop(item);
                double left = Canvas.GetLeft(item);
                // An element without an explicit Canvas position is treated as being at 0 on that
                // axis.
                if (Double.IsNaN(top))
                    top = 0;
                if (Double.IsNaN(left))
                    left = 0;
                Canvas.SetTop(item, top + deltY);
                Canvas.SetLeft(item, left + deltX);
            }         
            Canvas.SetTop(gridSelect, Canvas.GetTop(gridSelect) + deltY);
            Canvas.SetLeft(gridSelect, Canvas.GetLeft(gridSelect) + deltX);
            // The grid is arranged right away at its new position so the frame follows the pointer
            // before the next layout pass.
            gridSelect.Arrange(new Rect(Canvas.GetLeft(gridSelect), Canvas.GetTop(gridSelect), gridSelect.Width, gridSelect.Height));
        }

        /// <summary>
        /// Resizes each selected element as if the frame were stretched along its own axes: wScale
        /// acts along the grid's width axis, hScale along its height axis, and deltVector shifts
        /// everything, for example to keep the opposite corner or the centre fixed.
        /// </summary>
        private void ScaleElements(double wScale, double hScale, Vector deltVector)
        {
            var adornedCanvas = AdornedElement as CustomCanvas;
            if (adornedCanvas == null)
                return;
            if (wScale == 1 && hScale == 1)
                return;
            // The grid's top-left corner and its two edge vectors in canvas coordinates define the
            // frame's rotated axes, which the loop uses as directions only.
            Point xyIniPoint = gridSelect.TranslatePoint(new Point(0, 0), adornedCanvas);
            Point xH0Point = gridSelect.TranslatePoint(new Point(gridSelect.Width, 0), adornedCanvas);
            Vector changeHeight = gridSelect.TranslatePoint(new Point(0, gridSelect.Height), adornedCanvas) - xyIniPoint;
            Vector changeWidth = xH0Point - xyIniPoint;            
            foreach (FrameworkElement item in adornedCanvas.Children.Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty)))
            {
                    // Width and Height must be concrete numbers before the corners are read, so
                    // unset or infinite values, or values above the rendered size, are replaced by
                    // the actual size.
                    if (double.IsNaN(item.Width) || double.IsNegativeInfinity(item.Width) || double.IsPositiveInfinity(item.Width) || item.Width > item.ActualWidth)
                    {
                        item.Width = item.ActualWidth;
                    }
                    if (double.IsNaN(item.Height) || double.IsNegativeInfinity(item.Height) || double.IsPositiveInfinity(item.Height)|| item.Height > item.ActualHeight)
                    {
                        item.Height = item.ActualHeight;
                    }
                    // The element's four corners in canvas coordinates, with its own rotation
                    // included.
                    Point[] pt = {
                    item.TranslatePoint(new Point(0,0), adornedCanvas),
                    item.TranslatePoint(new Point(item.Width,0), adornedCanvas),
                    item.TranslatePoint(new Point(item.Width,item.Height), adornedCanvas),
                    item.TranslatePoint(new Point(0,item.Height), adornedCanvas)
                }; 
                    for (int i = 0; i < pt.Length; i++)
                    {
                        Vector vt = pt[i] - xyIniPoint;
                        // Each corner vector from the frame origin is split into ht1, its part
                        // along the width axis, and ht, its distance from that axis, using the
                        // absolute angle between the vector and the width edge.
                        double ht = vt.Length * Math.Sin(Math.Abs(Vector.AngleBetween(changeWidth, vt) * Math.PI / 180));
                        double ht1 = vt.Length * Math.Cos(Math.Abs(Vector.AngleBetween(changeWidth, vt) * Math.PI / 180));
                        // The corner moves along the width axis by ht1 * (wScale - 1) and then
                        // along the height axis by ht * (hScale - 1); example with an unrotated
                        // frame of edges (100, 0) and (0, 50), corner (40, 20), wScale 1.5 and
                        // hScale 2: it moves by (20, 0) and then (0, 20), reaching (60, 40).
                        Vector dt = new Vector(changeHeight.Y, -changeHeight.X) / changeHeight.Length * (ht1 * (wScale - 1));
                        pt[i].X += dt.X;
                        pt[i].Y += dt.Y;

                        dt = new Vector(-changeWidth.Y, changeWidth.X) / changeWidth.Length * (ht * (hScale - 1));
                        pt[i].X += dt.X;
                        pt[i].Y += dt.Y;
                        pt[i].X += deltVector.X;
                        pt[i].Y += deltVector.Y;
                    }
                            
                    // The new size is the length of the moved top and left edges, so it stays
                    // correct for rotated elements.
                    double distY = Point.Subtract(pt[3], pt[0]).Length;
                    double distX = Point.Subtract(pt[1], pt[0]).Length;
                    item.Width = distX;
                    item.Height = distY;
                    if (item.RenderTransform is RotateTransform)
                    {
                        RotateTransform rotate = item.RenderTransform as RotateTransform;
                        // The rotation centre is moved to the new middle so the element keeps
                        // rotating about its own centre after the resize.
                        rotate.CenterX = distX / 2;
                        rotate.CenterY = distY / 2;
                    }

                    // Canvas left and top are the unrotated origin, so the offset that the
                    // rotation applies to point (0, 0) is subtracted, which puts the rotated
                    // top-left corner exactly on the moved corner pt[0].
                    Point pt1 = item.RenderTransform.Transform(new Point(0, 0));
                    double left1 = pt[0].X - pt1.X;
                    double top1 = pt[0].Y - pt1.Y;                   
                    Canvas.SetLeft(item, left1);
                    Canvas.SetTop(item, top1);
            }
            isModify = true;
           
        }

        /// <summary>
        /// Rotates the whole selection by deltAngle degrees about the frame centre: each element
        /// turns about its own centre and is moved so that its centre follows the frame's rotation,
        /// and the frame turns last.
        /// </summary>
        private void RotateElements(double deltAngle)
        {
            CustomCanvas adornedCanvas = AdornedElement as CustomCanvas;
            if (adornedCanvas == null)
                return;
            if (deltAngle == 0)
                return;
            IEnumerable<FrameworkElement> seledEl = (adornedCanvas.Children.Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty)));
            // The target transform uses the grid's current centre with the angle increased by
            // deltAngle; a clone is used so the live grid transform stays unchanged until the loop
            // ends.
            RotateTransform gridRotate = gridSelect.RenderTransform.Clone() as RotateTransform;
            RotateTransform elementsRotate = new RotateTransform(gridRotate.Angle + deltAngle , gridRotate.CenterX, gridRotate.CenterY);
            foreach (FrameworkElement item in seledEl)
            {
                double height = item.RenderSize.Height;
                double width = item.RenderSize.Width;              
                // Each element's centre is taken in the grid's unrotated local coordinates, then
                // placed once under the target rotation and once under the current one; the
                // difference between the two is how far the centre must move.
                Point PtTempFeOrgPoint = item.TranslatePoint(new Point(width / 2, height / 2), gridSelect); //元素中心
                Point elementsRotateCialPoint = elementsRotate.Transform(PtTempFeOrgPoint);//随着窗口旋转的目标点位置
                PtTempFeOrgPoint = gridSelect.RenderTransform.Transform(PtTempFeOrgPoint);//临时的元素起始点位置

                (item.RenderTransform as RotateTransform).Angle += deltAngle;
                Canvas.SetLeft(item, Canvas.GetLeft(item) + elementsRotateCialPoint.X - PtTempFeOrgPoint.X);
                Canvas.SetTop(item, Canvas.GetTop(item) + elementsRotateCialPoint.Y- PtTempFeOrgPoint.Y);
                        
                // Masked elements have their adorners re-arranged so those adorners follow the new
                // angle.
                if ((bool)item.GetValue(CustomCanvas.ShowMaskedProperty))
                {
                    foreach (Adorner adorner in AdornerLayer.GetAdornerLayer(item).GetAdorners(item))
                    {
                        adorner.InvalidateArrange();
                    }
                }
            }
            (gridSelect.RenderTransform as RotateTransform).Angle += deltAngle;           

            this.isModify = true;
        }

        /// <summary>
        /// Handles each thumb drag step: corner thumbs resize the frame and selection with the
        /// opposite corner as anchor, and the rotate thumb turns them by the angle the pointer
        /// swept about the frame centre; any exception is caught and the step has no effect.
        /// </summary>
        private void Grid_DragDelta(object sender, DragDeltaEventArgs e)
        {
            CustomCanvas adornedCanvas = AdornedElement as CustomCanvas;
            if (adornedCanvas == null)
                return;
            try
            {
                //修改缩放， 不在对四个点采取位置修改值判断， 直接使用既定法则为 dest 对 src 进行Dot 对角点， 由此判断缩放
                if (e.Source == gridSelect.Children[4] ||
                    e.Source == gridSelect.Children[5] ||
                    e.Source == gridSelect.Children[6] ||
                    e.Source == gridSelect.Children[7])
                {
                    // p1 to p4 are the frame corners in canvas coordinates, clockwise from
                    // top-left; xH0Vector is the left edge (height axis) and changeWidth the top
                    // edge (width axis).
                    Point p1 = gridSelect.TranslatePoint(new Point(0, 0), adornedCanvas);
                    Point p2 = gridSelect.TranslatePoint(new Point(gridSelect.Width, 0), adornedCanvas);
                    Point p3 = gridSelect.TranslatePoint(new Point(gridSelect.Width, gridSelect.Height), adornedCanvas);
                    Point p4 = gridSelect.TranslatePoint(new Point(0, gridSelect.Height), adornedCanvas);
                    Vector xH0Vector = p4 - p1;
                    Vector changeWidth = p2 - p1;
                    Vector deltVector1 = new Vector(0, 0);
                    Vector deltVector2 = new Vector(0, 0);
                    double deltHeight=0;
                    double deltWidth=0 ;
                    if (e.Source == gridSelect.Children[4])
                    {
                        deltVector1 = (Mouse.GetPosition(adornedCanvas) - p3);
                        deltVector2 = (Mouse.GetPosition(adornedCanvas) - p1);
                        // For the top-left thumb the anchor is p3: the new height and width are
                        // the pointer's distance back from p3 along each axis, and the origin
                        // shifts by the full pointer offset from p1.
                        deltHeight = -(xH0Vector.X * deltVector1.X + xH0Vector.Y * deltVector1.Y) / xH0Vector.Length;
                        deltWidth = -(changeWidth.X * deltVector1.X + changeWidth.Y * deltVector1.Y) / changeWidth.Length;
                    }
                    else if (e.Source == gridSelect.Children[5])
                    {
                        deltVector1 = (Mouse.GetPosition(adornedCanvas) - p4);
                        deltVector2 = (Mouse.GetPosition(adornedCanvas) - p2);

                        // For the top-right thumb the anchor is p4; the origin shift keeps only
                        // the part of the pointer's offset from p2 along the height axis, so the
                        // left edge stays where it is.
                        double deltScale = (xH0Vector.X * deltVector2.X + xH0Vector.Y * deltVector2.Y) / xH0Vector.Length;
                        deltVector2 = xH0Vector / xH0Vector.Length * deltScale;
                        deltHeight = -(xH0Vector.X * deltVector1.X + xH0Vector.Y * deltVector1.Y) / xH0Vector.Length;
                        deltWidth = (changeWidth.X * deltVector1.X + changeWidth.Y * deltVector1.Y) / changeWidth.Length;
                    }
                    else if (e.Source == gridSelect.Children[6])
                    {
                        deltVector1 = (Mouse.GetPosition(adornedCanvas) - p1);
                        deltVector2.X = 0;
                        deltVector2.Y = 0;
                        // For the bottom-right thumb the anchor is p1, so there is no origin
                        // shift; example with an unrotated 100 by 50 frame at (0, 0) and the
                        // pointer at (120, 70): the new size is 120 by 70.
                        deltHeight = (xH0Vector.X * deltVector1.X + xH0Vector.Y * deltVector1.Y) / xH0Vector.Length;
                        deltWidth = (changeWidth.X * deltVector1.X + changeWidth.Y * deltVector1.Y) / changeWidth.Length;
                    }
                    else if (e.Source == gridSelect.Children[7])
                    {
                        deltVector1 = (Mouse.GetPosition(adornedCanvas) - p2);

                        deltVector2 = (Mouse.GetPosition(adornedCanvas) - p4);
                        // For the bottom-left thumb the anchor is p2; the origin shift keeps only
                        // the part of the pointer's offset from p4 along the width axis, so the
                        // top edge stays where it is.
                        double deltScale = (changeWidth.X * deltVector2.X + changeWidth.Y * deltVector2.Y) / changeWidth.Length;
                        deltVector2 = changeWidth / changeWidth.Length * deltScale;
                        deltHeight = (xH0Vector.X * deltVector1.X + xH0Vector.Y * deltVector1.Y) / xH0Vector.Length;
                        deltWidth = -(changeWidth.X * deltVector1.X + changeWidth.Y * deltVector1.Y) / changeWidth.Length;
                    }
                    // A new height under 2 that is also smaller than the current height keeps the
                    // current height, and the shift's height-axis part is removed so the frame
                    // does not slide on that axis.
                    if (deltHeight < 2 && gridSelect.Height > deltHeight)
                    {
                        deltHeight = gridSelect.Height;
                        deltVector2 -= xH0Vector / xH0Vector.Length * (xH0Vector.X * deltVector2.X + xH0Vector.Y * deltVector2.Y) / xH0Vector.Length;
                    }

                    // The same limit applies to the width, removing the shift's width-axis part.
                    if (deltWidth < 2 && gridSelect.Width > deltWidth)
                    {
                        deltWidth = gridSelect.Width;
                        deltVector2 -= changeWidth / changeWidth.Length * (changeWidth.X * deltVector2.X + changeWidth.Y * deltVector2.Y) / changeWidth.Length;
                    }
                    // The ratios are new size over old size; deltH is the width ratio and is
                    // passed first, as ScaleElements' width scale.
                    double deltW = deltHeight / gridSelect.Height;
                    double deltH = deltWidth / gridSelect.Width;

                    // The grid size is updated before ScaleElements, which reads the grid axes for
                    // direction only.
                    gridSelect.Height = deltHeight;
                    gridSelect.Width = deltWidth;
                    ScaleElements(deltH, deltW, deltVector2);
                }
                //修改旋转角度， 依据是拿到开始转动点和现在转动点到框框中心点的角度差即为旋转角度
                else if (e.Source == gridSelect.Children[3])
                {
                    // Vector.AngleBetween gives the signed angle in degrees from the previous
                    // radius to the current one; storing the current radius makes the next step
                    // measure only new movement.
                    Vector changeVector = Mouse.GetPosition(adornedCanvas) - centerPoint;
                    double angle = Vector.AngleBetween(startVector, changeVector);
                    startVector = changeVector;
                    RotateElements(angle);
                }
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }
       
        /// <summary>
        /// 添加Child所需要重载的函数
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            // Always returns gridSelect, whatever the index, because the adorner has exactly one
            // visual child.
            return gridSelect;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        //测量边界矩形的最小矩形Rect
        private Rect TranlateRect(FrameworkElement fe1, FrameworkElement fe2)
        {
            // The result is the axis-aligned rectangle in fe2's coordinates that encloses fe1's
            // four rendered corners, with any transforms between the two included.
            Point[] pt = {
                fe1.TranslatePoint(new Point(0,0), fe2),
                fe1.TranslatePoint(new Point(fe1.RenderSize.Width,0), fe2),
                fe1.TranslatePoint(new Point(fe1.RenderSize.Width,fe1.RenderSize.Height), fe2),
                fe1.TranslatePoint(new Point(0,fe1.RenderSize.Height), fe2)
            };

            return new Rect(
                new Point(pt.Min(x => x.X), pt.Min(x => x.Y)),
                new Point(pt.Max(x => x.X), pt.Max(x => x.Y)));
        }

        /// <summary>
        /// Refits the frame to the selection: the selected elements' corners are measured in the
        /// frame's rotated axes, the enclosing box is rotated back onto the canvas, and the grid is
        /// sized and placed to cover it.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            
            if (this.AdornedElement is Canvas)
            {
              
                IEnumerable<FrameworkElement> seledEl = ((this.AdornedElement as Canvas).Children).Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty));
                if (seledEl.Count() > 0)
                {
                    double gridAngle = 0;
                    if (gridSelect.RenderTransform is RotateTransform)
                    {
                        gridAngle = (gridSelect.RenderTransform as RotateTransform).Angle;
                    }
                    // A rotation about the origin by the frame's angle; its inverse turns canvas
                    // points into the frame's axes, so a min and max there give a box aligned with
                    // the rotated frame.
                    RotateTransform rotate = new RotateTransform(gridAngle);

                    List<Point> sss = new List<Point>();
                    foreach (FrameworkElement fe in seledEl)
                    {
                        Point p0 = rotate.Inverse.Transform(fe.TranslatePoint(new Point(0, 0), AdornedElement)); ;
                        sss.Add(p0);
                        Point p1 = rotate.Inverse.Transform(fe.TranslatePoint(new Point(fe.RenderSize.Width, 0), AdornedElement));
                        sss.Add(p1);
                        Point p2 = rotate.Inverse.Transform(fe.TranslatePoint(new Point(fe.RenderSize.Width, fe.RenderSize.Height), AdornedElement));
                        sss.Add(p2);
                        Point p3 = rotate.Inverse.Transform(fe.TranslatePoint(new Point(0, fe.RenderSize.Height), AdornedElement));
                        sss.Add(p3);
                    }
                    double Minx = sss.Min(x => x.X);
                    double Miny = sss.Min(x => x.Y);
                    double Maxx = sss.Max(x => x.X);
                    double Maxy = sss.Max(x => x.Y);
                    // Rotating the box corners back gives the frame's top-left corner on the
                    // canvas, and the edge lengths give its width and height, which a rotation
                    // leaves unchanged.
                    Point ptleft = rotate.Transform(new Point(Minx, Miny));
                    Point ptright = rotate.Transform(new Point(Maxx, Miny));
                    Point xY0 = rotate.Transform(new Point(Minx, Maxy));
                    double distY = Point.Subtract(xY0, ptleft).Length;
                    double distX = Point.Subtract(ptright, ptleft).Length;
                    if (gridSelect.RenderTransform is RotateTransform)
                    {
                        RotateTransform rotate1 = gridSelect.RenderTransform as RotateTransform;
                        // The grid rotates about its own centre, so the centre is moved to the
                        // middle of the new size before the offset below is computed.
                        rotate1.CenterX = distX / 2;
                        rotate1.CenterY = distY / 2;
                    }
                    // Canvas left and top place the unrotated grid, so the offset that the grid's
                    // rotation gives point (0, 0) is subtracted, which puts the rotated top-left
                    // corner on ptleft.
                    Point pt1 = gridSelect.RenderTransform.Transform(new Point(0, 0));
                    double left = ptleft.X - pt1.X;
                    double top = ptleft.Y - pt1.Y;
                    Canvas.SetLeft(gridSelect, left);
                    Canvas.SetTop(gridSelect, top);
                    gridSelect.Width = distX;
                    gridSelect.Height = distY;
                    gridSelect.Arrange(new Rect(left, top, distX, distY));
                    
                    // The dashed outlines are built about 100 ms later on the UI thread, after the
                    // new size and position have been applied, so the TranslatePoint calls to the
                    // grid read the updated layout.
                    Task.Run(() => {
                        Thread.Sleep(100);

                        gridSelect.Dispatcher.Invoke(() =>
                        {
                            GeometryGroup gm = new GeometryGroup();

                            // Elements are grouped by the first key of their Grouped collection,
                            // with -1 standing for ungrouped elements.
                            foreach (var group in seledEl.GroupBy(x =>
                            {
                                Int32Collection tmp = CustomCanvas.GetGrouped(x);
                                if (tmp.Count == 0)
                                    return -1;
                                return tmp[0];
                            }))
                            {

                                // Ungrouped elements each get their own outline one pixel outside
                                // their four corners, following the element's rotation.
                                if (group.Key == -1)
                                {
                                    foreach (FrameworkElement fe in group)
                                    {
                                        Point ptLe = fe.TranslatePoint(new Point(-1, -1), gridSelect);
                                        Point ptRi = fe.TranslatePoint(new Point(fe.RenderSize.Width + 1, -1), gridSelect);
                                        Point ptBo = fe.TranslatePoint(new Point(fe.RenderSize.Width + 1, fe.RenderSize.Height + 1), gridSelect);
                                        Point pXY0 = fe.TranslatePoint(new Point(-1, fe.RenderSize.Height + 1), gridSelect);
                                        gm.Children.Add(new LineGeometry() { StartPoint = ptLe, EndPoint = ptRi });
                                        gm.Children.Add(new LineGeometry() { StartPoint = ptRi, EndPoint = ptBo });
                                        gm.Children.Add(new LineGeometry() { StartPoint = ptBo, EndPoint = pXY0 });
                                        gm.Children.Add(new LineGeometry() { StartPoint = pXY0, EndPoint = ptLe });
                                    }
                                }
                                else
                                {
                                    // Grouped elements share one outline: the box, aligned with
                                    // the frame, that encloses all members' corners one pixel out.
                                    List<Point> sssas = new List<Point>();
                                    foreach (FrameworkElement fe in group)
                                    {
                                        sssas.Add(fe.TranslatePoint(new Point(-1, -1), gridSelect));
                                        sssas.Add(fe.TranslatePoint(new Point(fe.RenderSize.Width + 1, -1), gridSelect));
                                        sssas.Add(fe.TranslatePoint(new Point(fe.RenderSize.Width + 1, fe.RenderSize.Height + 1), gridSelect));
                                        sssas.Add(fe.TranslatePoint(new Point(-1, fe.RenderSize.Height + 1), gridSelect));
                                    }
                                    double Minxas = sssas.Min(x => x.X);
                                    double Minyas = sssas.Min(x => x.Y);
                                    double Maxxas = sssas.Max(x => x.X);
                                    double Maxyas = sssas.Max(x => x.Y);
                                    gm.Children.Add(new LineGeometry() { StartPoint = new Point(Minxas, Minyas), EndPoint = new Point(Maxxas, Minyas) });
                                    gm.Children.Add(new LineGeometry() { StartPoint = new Point(Maxxas, Minyas), EndPoint = new Point(Maxxas, Maxyas) });
                                    gm.Children.Add(new LineGeometry() { StartPoint = new Point(Maxxas, Maxyas), EndPoint = new Point(Minxas, Maxyas) });
                                    gm.Children.Add(new LineGeometry() { StartPoint = new Point(Minxas, Maxyas), EndPoint = new Point(Minxas, Minyas) });

                                }
                            }                           
                            // The outlines are drawn as the fill of the border rectangle, so they
                            // move and rotate with the grid without adding more children.
                            Pen pen = new Pen() { Brush = new SolidColorBrush(Color.FromRgb(0xb2, 0xcb, 0xff)), Thickness = 1, DashStyle = DashStyles.Dash };
                            (gridSelect.Children[1] as Rectangle).Fill = new DrawingBrush( new GeometryDrawing(Brushes.Transparent, pen, gm));
                        });

                    });
                }
                else
                {
                    // With nothing selected the grid is arranged to an empty rectangle and
                    // collapsed, so no frame or icons are shown.
                    gridSelect.Arrange(new Rect(0 , 0 , 0 , 0 ));
                    gridSelect.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            return finalSize;
        }

        /// <summary>
        /// 滚轮事件-无操作
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Marking the preview event handled stops the mouse wheel from reaching the adorned
            // canvas and its children while the pointer is over the frame.
            e.Handled = true ;
        }

        /// <summary>
        /// Leaves the adorner's transform unchanged but records transforms as it goes: the grid's
        /// Tag gets the live RenderTransform and each grid child's Tag gets a clone taken at this
        /// call.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform g)
        {
            Transform origTransform = gridSelect.RenderTransform.Clone();
            gridSelect.Tag = gridSelect.RenderTransform;
            foreach (var item in gridSelect.Children)
            {
                (item as FrameworkElement).Tag = origTransform;
            }
            return g;
        }
    }
}
