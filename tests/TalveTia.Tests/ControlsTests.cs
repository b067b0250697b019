/*
 * Builds the app's custom controls on the UI thread of a started phone and checks what they draw,
 * how they lay out and which commands they run. Ui runs each construction and change on that
 * thread and returns its result. Show pushes a page over the current one and returns the screen
 * once the phone is idle. Drawn output is read back through Pixel from a snapshot of the Skia
 * canvas inside a control's layout. The last test works only with the app's data files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AiForms.Effects;
using Prism.Commands;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TalveTia.Controls;
using TalveTia.DataTemplates;
using TalveTia.Device;
using TalveTia.Utils;
using TalveTia.ViewModels;
using UXForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xunit;

namespace TalveTia.Tests
{
    // The app's reusable controls, used as a page would use them on a started phone.
    public class ControlsTests
    {
        /// <summary>
        /// Runs f on the UI thread and returns its value; the tests go through it for anything that
        /// touches a bindable object.
        /// </summary>
        static T Ui<T>(Func<T> f) => UiThread.Current.Invoke(f);

        // Shows the page on the phone, pushed over the products page.
        static string Show(Phone phone, Page page) { Ui(() => Application.CurrentPageOf(Application.Current).Navigation.PushAsync(page)); return phone.Idle(); }

        /// <summary>
        /// Reads one pixel of the control's last drawing. The control is cast to a Layout whose
        /// first child is an SKCanvasView, and that canvas's snapshot becomes a bitmap.
        /// </summary>
        static SKColor Pixel(View view, int x, int y) => SKBitmap.FromImage(((SKCanvasView)((Layout)view).Children[0]).Snapshot).GetPixel(x, y);

        [Fact]
        public void UXViewPaintsBackgroundBorderAndChosenCorners()
        {
            Phones.Started();
            var view = Ui(() =>
            {
                // A 100 by 60 view with only the top-left corner rounded, at radius 20, and a blue
                // border 2 wide. Its background comes from a binding, so the drawing must follow
                // the binding context.
                var v = new UXView { WidthRequest = 100, HeightRequest = 60, CornerRadius = 20, CornerToRound = Corner.TopLeft, BorderWidth = 2, BorderColor = Color.Blue };
                v.SetBinding(UXView.BackgroundColorProperty, "Colour");
                // The page is not kept; it only gives the view a binding context in which Colour
                // resolves to black.
                new ContentPage { BindingContext = new { Colour = Color.Black }, Content = v };
                return v;
            });
            // Pixel (1,1) lies outside the radius-20 arc of the rounded top-left corner, so it is
            // transparent. The three square corners show the blue border, and the middle shows the
            // bound black.
            Assert.Equal(0, Pixel(view, 1, 1).Alpha);
            Assert.Equal(SKColors.Blue, Pixel(view, 99, 0));
            Assert.Equal(SKColors.Black, Pixel(view, 50, 30));
            Assert.Equal(SKColors.Blue, Pixel(view, 0, 59));
            // Moving the rounding to the bottom-left makes (1,58) transparent and turns the
            // top-left square again, so a change of corner is redrawn.
            Ui(() => view.CornerToRound = Corner.BottomLeft);
            Assert.Equal(0, Pixel(view, 1, 58).Alpha);
            Assert.Equal(SKColors.Blue, Pixel(view, 0, 0));
            // A relative width follows a parent that has its width, and waits for one that has none yet.
            var (half, early) = Ui(() =>
            {
                // h goes into the 100-wide view, while e goes into a new StackLayout that has no
                // width yet.
                var (h, e) = (new UXView { RelativeSize = 0.5 }, new UXView { RelativeSize = 0.5 });
                ((Grid)view).Children.Add(h);
                new StackLayout().Children.Add(e);
                return (h, e);
            });
            // Half of the 100-wide parent gives 50, set both as WidthRequest and as the width of
            // the single column. The view whose parent has no width keeps the default -1.
            Assert.Equal(50, half.WidthRequest);
            Assert.Equal(50, half.ColumnDefinitions.Single().Width.Value);
            Assert.Equal(-1, early.WidthRequest);
            // The border width is kept in dp and drawn at the phone's density.
            UiThread.Current.Invoke(() => { UXView.Density = 2; view.BorderWidth = 3; });
            Assert.Equal(3, view.BorderWidth);
            Assert.Equal(SKColors.Blue, Pixel(view, 5, 30));
            // Density is static and shared by every UXView, so it is set back to 1 for the other
            // tests.
            UiThread.Current.Invoke(() => UXView.Density = 1);
        }

        [Fact]
        public void UXButtonRunsItsCommandWhenTouchesEndInside()
        {
            Phones.Started();
            var run = new List<object>();
            var canRun = true;
            // The command records each parameter it runs with, and canRun drives CanExecute so the
            // test can switch the button's enabled state.
            var command = new DelegateCommand<string>(s => run.Add(s), s => canRun);
            var button = Ui(() =>
            {
                var b = new UXButton { WidthRequest = 100, HeightRequest = 40, CommandParameter = "uno", BackgroundColor = Color.Blue };
                b.SetBinding(UXButton.CommandProperty, "Go");
                new ContentPage { BindingContext = new { Go = command }, Content = b };
                return b;
            });
            // A finger down at (10, 10), moved to (x, 12) and lifted there.
            bool Touch(float x) => Ui(() => button.TouchesBegan(new[] { new SKPoint(10, 10) }) && button.TouchesMoved(new[] { new SKPoint(x, 12) }) && button.TouchesEnded(new[] { new SKPoint(x, 12) }));
            // The finger ends inside the 100-wide button, so the command runs once with the
            // CommandParameter.
            Touch(20);
            Assert.Equal(new object[] { "uno" }, run);
            // Lifting at x = 150, outside the button, cancels the tap, so nothing more is
            // recorded.
            Touch(150);
            Assert.Single(run);
            canRun = false;
            // Each RaiseCanExecuteChanged carries the current CanExecute result into IsEnabled, in
            // both directions.
            command.RaiseCanExecuteChanged();
            Assert.False(button.IsEnabled);
            canRun = true;
            command.RaiseCanExecuteChanged();
            Assert.True(button.IsEnabled);
            // A newly bound command takes over: the first one no longer sets the enabled state.
            Ui(() => button.BindingContext = new { Go = new DelegateCommand<string>(s => { }) });
            canRun = false;
            // The first command now reports false, yet the button stays enabled because it follows
            // the new one.
            command.RaiseCanExecuteChanged();
            Assert.True(button.IsEnabled);
        }

        /// <summary>
        /// Picks a span size from the text length: length 1 gives Single, any other length up to 5
        /// gives Double, and anything longer gives Quad. The label binds to the item itself.
        /// </summary>
        class SizeSelector : DataTemplateSelector
        {
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, ".");
                GridListView.SetSize(label, ((string)item).Length switch { 1 => SpanSize.Single, <= 5 => SpanSize.Double, _ => SpanSize.Quad });
                return label;
            });
        }

        /// <summary>
        /// Writes each child of the list's inner grid as text@row,column,rowSpanxcolumnSpan in
        /// child order; a child that is not a label has empty text.
        /// </summary>
        static string Cells(GridListView list) => string.Join(" ", ((Grid)list.Content).Children.Select(v =>
            $"{(v as Label)?.Text}@{Grid.GetRow(v)},{Grid.GetColumn(v)},{Grid.GetRowSpan(v)}x{Grid.GetColumnSpan(v)}"));

        [Fact]
        public void GridListViewLaysItemsInTwoColumnsBySize()
        {
            // The list is parsed from XAML at run time, so its header, empty view and item
            // template are set the way a page declares them.
            var page = new ContentPage().LoadFromXaml(@"<ContentPage xmlns='http://xamarin.com/schemas/2014/forms' xmlns:c='clr-namespace:TalveTia.Controls;assembly=TalveTia'>
  <c:GridListView ItemsSource='{Binding Items}'>
    <c:GridListView.EmptyView><Label Text='Nessun prodotto' /></c:GridListView.EmptyView>
    <c:GridListView.HeaderTemplate><DataTemplate><Label Text='Offerte' /></DataTemplate></c:GridListView.HeaderTemplate>
    <c:GridListView.ItemTemplate><DataTemplate><Label Text='{Binding .}' /></DataTemplate></c:GridListView.ItemTemplate>
  </c:GridListView>
</ContentPage>");
            var list = (GridListView)page.Content;
            page.BindingContext = new { Items = new List<string> { "a", "lungo", "b", "c", "lunghissimo", "d" } };
            // With one plain template every item is 1x1: the header spans both columns of row 0,
            // and the six items fill rows 1 to 3 two at a time.
            Assert.Equal("Offerte@0,0,1x2 a@1,0,1x1 lungo@1,1,1x1 b@2,0,1x1 c@2,1,1x1 lunghissimo@3,0,1x1 d@3,1,1x1", Cells(list));
            list.ItemTemplate = new SizeSelector();
            // With the selector a Double item takes a whole row, so the single item before it
            // stays alone on row 1. A Quad item takes 2x2, rows 4 and 5, so the next item starts
            // on row 6.
            Assert.Equal("Offerte@0,0,1x2 a@1,0,1x1 lungo@2,0,1x2 b@3,0,1x1 c@3,1,1x1 lunghissimo@4,0,2x2 d@6,0,1x1", Cells(list));
            list.ItemsSource = new List<string>();
            // An empty source shows only the empty view, in the header's place.
            Assert.Equal("Nessun prodotto@0,0,1x2", Cells(list));
            // A layout pass forced through the non-public InvalidateLayout must leave the same
            // cells, so the items and the header are not added twice.
            typeof(Layout).GetMethod("InvalidateLayout", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, null);
            Assert.Equal("Nessun prodotto@0,0,1x2", Cells(list));
        }

        /// <summary>
        /// Creates a product cell from its type name by reflection, passing 360 as a double to its
        /// constructor. It then binds the named static bindable property to the whole binding
        /// context.
        /// </summary>
        static View Cell(string name, string bound, object context)
        {
            var type = typeof(App).Assembly.GetType("TalveTia.Controls.ProductCells." + name);
            var cell = (View)Activator.CreateInstance(type, 360d);
            cell.SetBinding((BindableProperty)type.GetField(bound, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null), ".");
            cell.BindingContext = context;
            return cell;
        }

        /// <summary>
        /// Walks the logical tree depth first, each element before its children.
        /// </summary>
        static IEnumerable<Element> Tree(Element e) => e.LogicalChildren.SelectMany(Tree).Prepend(e);

        // What a tap on each view with a command runs, as "command(parameter)".
        static string Taps(View cell, ProductsViewerViewModel vm) => string.Join(" ", Tree(cell).Select(e => (c: AddCommand.GetCommand(e), p: AddCommand.GetCommandParameter(e))).Where(t => t.c != null)
            .Select(t => (t.c == vm.CallCommand ? "call" : t.c == vm.OpenMapCommand ? "map" : t.c == vm.OpenDetailCommand ? "detail" : "?") + $"({(t.p as Models.Product)?.Name ?? t.p})"));

        [Fact]
        public void ProductCellsShowTheirProductsAndRunTheCommands()
        {
            var phone = Phones.Started();
            // The started phone shows the products page, so its binding context is the products
            // view model whose shown items feed the cells.
            var vm = Ui(() => (ProductsViewerViewModel)Application.CurrentPageOf(Application.Current).BindingContext);
            var a = vm.ShownProducts;
            // Builds one cell of each kind: the first three are bound to single items, and the
            // last to a row that holds items 3 and 4.
            var cells = Ui(() => new[] { Cell("ProductCellSingle", "ProductProperty", a[0]), Cell("ProductCellDouble", "ProductProperty", a[1]),
                Cell("ProductCellQuadruple", "ProductProperty", a[2]), Cell("ProductSideToSideCells", "MultiProductProperty", new MultiProductRow { first = a[3], second = a[4] }) });
            var page = Ui(() => new ContentPage { Content = new ScrollView { Content = new StackLayout { Children = { cells[0], cells[1], cells[2], cells[3] } } } });
            var shown = Show(phone, page);
            // Names are matched ignoring case, since the screen may show them in another case.
            Assert.All(a.Take(5), x => Assert.Contains(x.Product.Name, shown, StringComparison.OrdinalIgnoreCase));
            Assert.Contains(a[4].Product.DiscountedPriceLabel, shown);
            // The single cell wires no command. Each larger cell wires detail to the product, and
            // call and map to the producer id; the side-by-side cell does this once per item.
            Assert.Equal("", Ui(() => Taps(cells[0], vm)));
            string Of(TemplateAdapter x) => $"detail({x.Product.Name}) call({x.Producer.Id}) map({x.Producer.Id})";
            Assert.Equal(Of(a[1]), Ui(() => Taps(cells[1], vm)));
            Assert.Equal(Of(a[2]), Ui(() => Taps(cells[2], vm)));
            Assert.Equal(Of(a[3]) + " " + Of(a[4]), Ui(() => Taps(cells[3], vm)));
            phone.Send("tap Chiama");
            // The opened list must hold a tel: address with the last item's producer phone.
            Assert.Contains("uri: tel:" + a[4].Producer.Phone, phone.Opened);
            Assert.Contains("PRODUTTORE", phone.Send("tap " + a[1].Product.ImageUrl));
        }

        [Fact]
        public void VideoSourceConverterChoosesTheSource()
        {
            var converter = new VideoSourceConverter();
            // An http address becomes a UriVideoSource, and a file address a ResourceVideoSource
            // that keeps the whole string as Path. Blank text throws.
            Assert.Equal("https://talvetia.example/v.mp4", Assert.IsType<UriVideoSource>(converter.ConvertFromInvariantString("https://talvetia.example/v.mp4")).Uri);
            Assert.Equal("file:///sdcard/v.mp4", Assert.IsType<ResourceVideoSource>(converter.ConvertFromInvariantString("file:///sdcard/v.mp4")).Path);
            Assert.Throws<InvalidOperationException>(() => converter.ConvertFromInvariantString(" "));
        }

        [Fact]
        public void ImageSwitchTriggerActionSwitchesTheImage()
        {
            var phone = Phones.Started();
            var page = Ui(() => new ContentPage().LoadFromXaml(@"<ContentPage xmlns='http://xamarin.com/schemas/2014/forms' xmlns:triggers='clr-namespace:TalveTia.Triggers;assembly=TalveTia'>
  <ImageButton Source='preferred_bw'>
    <ImageButton.Triggers><EventTrigger Event='Clicked'><triggers:ImageSwitchTriggerAction /></EventTrigger></ImageButton.Triggers>
  </ImageButton>
</ContentPage>"));
            // Each click swaps the button between the two images, and the next click swaps it
            // back.
            Assert.Contains("(image: preferred_bw)", Show(phone, page));
            Assert.Contains("(image: preferred_rgb)", phone.Send("tap preferred_bw"));
            Assert.Contains("(image: preferred_bw)", phone.Send("tap preferred_rgb"));
        }

        [Fact]
        public void FileSystemManagerSavesOnlyChangedJson()
        {
            // The fresh phone gives empty app data, so the first save writes the file.
            Phones.Fresh();
            var cart = new List<string> { "101", "201" };
            Assert.True(FileSystemManager.SaveJsonData("cart.json", cart));
            Assert.True(File.Exists(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "cart.json")) && FileSystemManager.FileExists("cart.json"));
            // Saving the same list reports false, and so does a string holding the same JSON text.
            Assert.False(FileSystemManager.SaveJsonData("cart.json", cart));
            Assert.False(FileSystemManager.SaveJsonData("cart.json", "[\"101\",\"201\"]"));
            cart.Add("302");
            // A changed list is saved again and loads back equal.
            Assert.True(FileSystemManager.SaveJsonData("cart.json", cart));
            Assert.Equal(cart, FileSystemManager.LoadJsonData<List<string>>("cart.json"));
        }
    }
}
