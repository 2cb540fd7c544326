/*
 * Builds a task list entry as a StackPanel that holds a header TextBlock above a nine-column Grid
 * row of a check box, a title with a due icon, several text cells, tag colour swatches and a last
 * text cell. Each control is opened with BeginChild and closed with EndChild, so the shared
 * context's parent stack always mirrors the nesting being built. Every data binding goes through
 * BindPath, which briefly sets the context's target property while the binding is produced. The
 * tag items panel and item template are handed to Build_3 and Build_4 to create later.
 */
namespace WelnoTix.MailClient.IxneVio.Linux.Views;

using System;
using System.ComponentModel;
using CompiledAvaloniaXaml;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Data.Core;
using global::Avalonia.Layout;
using global::Avalonia.Markup.Xaml.MarkupExtensions;
using global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using global::Avalonia.Markup.Xaml.XamlIl.Runtime;
using global::Avalonia.Media;
using global::Avalonia.Media.Immutable;

public partial class TasksView : UserControl, IModuleView
{
    private partial class XamlClosure_28
    {
        public static unsafe object Build_2(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);

            // Calls BeginInit before adding the child and pushing it as the current parent. Each
            // call must be matched by one EndChild, and inner children must be ended before their
            // container.
            T BeginChild<T>(Panel parent, T child) where T : Control
            {
                ((ISupportInitialize)child).BeginInit();
                parent.Children.Add(child);
                context.PushParent(child);
                return child;
            }

            // Pops the parent stack before EndInit, which reverses the order used in BeginChild.
            void EndChild(Control child)
            {
                context.PopParent();
                ((ISupportInitialize)child).EndInit();
            }

            // Builds a one-step compiled path to the given property, read through an
            // INotifyPropertyChanged accessor. Mode stays Default unless a caller passes TwoWay,
            // as the check box does.
            void BindPath(AvaloniaObject target, AvaloniaProperty property, IPropertyInfo source, BindingMode mode = BindingMode.Default)
            {
                var extension = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(source, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build())
                {
                    Mode = mode
                };
                // The target property is set only for the ProvideValue call and then cleared, so
                // the next value provided on this shared context does not see a stale property.
                context.ProvideTargetProperty = property;
                var binding = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                target.Bind(property, binding);
            }

            // Returns the cell still open so the caller can set trimming, alignment or margin
            // before calling EndChild itself. Every cell shares the same foreground and
            // text-decoration bindings as the title.
            TextBlock AddCell(Panel parent, int column, IPropertyInfo text)
            {
                var cell = BeginChild(parent, new TextBlock());
                Grid.SetColumn(cell, column);
                BindPath(cell, TextBlock.TextProperty, text);
                BindPath(cell, TextBlock.ForegroundProperty, XamlIlHelpers.uqm());
                BindPath(cell, TextBlock.TextDecorationsProperty, XamlIlHelpers.uqs());
                cell.VerticalAlignment = VerticalAlignment.Center;
                return cell;
            }

            var root = new StackPanel();
            // Root is pushed by hand rather than through BeginChild because it has no parent panel
            // to join.
            context.IntermediateRoot = root;
            ((ISupportInitialize)root).BeginInit();
            context.PushParent(root);
            root.Background = new ImmutableSolidColorBrush(16777215u);

            var header = BeginChild(root, new TextBlock());
            BindPath(header, TextBlock.TextProperty, XamlIlHelpers.uqe());
            BindPath(header, Visual.IsVisibleProperty, XamlIlHelpers.uqh());
            header.FontWeight = FontWeight.SemiBold;
            // Looks up the foreground by the key "DcTextMuted" as a dynamic resource, so the
            // header follows later changes to that resource. It is provided through the same
            // set-then-clear target-property steps as BindPath.
            var mutedResource = new DynamicResourceExtension("DcTextMuted");
            context.ProvideTargetProperty = TextBlock.ForegroundProperty;
            var mutedBinding = mutedResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            header.Bind(TextBlock.ForegroundProperty, mutedBinding);
            header.Margin = new Thickness(0, 6, 0, 2);
            EndChild(header);

            var row = BeginChild(root, new Grid());
            // Six fixed columns take 28+86+86+100+66+66 = 432 pixels, and the three star columns
            // split the rest 3:1:1. For example, at a width of 932 the remaining 500 gives 300,
            // 100 and 100.
            row.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(28, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(3, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(86, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(86, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(100, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(66, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(66, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            };
            row.Background = new ImmutableSolidColorBrush(16777215u);

            var doneCheck = BeginChild(row, new CheckBox());
            Grid.SetColumn(doneCheck, 0);
            // TwoWay lets a click on the box write the checked state back to the bound source.
            BindPath(doneCheck, ToggleButton.IsCheckedProperty, XamlIlHelpers.uqk(), BindingMode.TwoWay);
            // Zero minimum sizes and padding let the check box fit inside the 28-pixel first
            // column.
            doneCheck.MinWidth = 0;
            doneCheck.MinHeight = 0;
            doneCheck.Padding = new Thickness(0, 0, 0, 0);
            doneCheck.VerticalAlignment = VerticalAlignment.Center;
            EndChild(doneCheck);

            // The title panel stays open until after both the icon and the title text are ended.
            var titlePanel = BeginChild(row, new StackPanel());
            Grid.SetColumn(titlePanel, 1);
            titlePanel.Orientation = Orientation.Horizontal;
            titlePanel.Spacing = 4;
            titlePanel.VerticalAlignment = VerticalAlignment.Center;

            var dueIcon = BeginChild(titlePanel, new global::FluentIcons.Avalonia.SymbolIcon());
            dueIcon.Symbol = global::FluentIcons.Common.Symbol.Calendar;
            ((global::FluentIcons.Avalonia.Internals.GenericIcon)dueIcon).FontSize = 14;
            BindPath(dueIcon, TemplatedControl.ForegroundProperty, XamlIlHelpers.uqm());
            BindPath(dueIcon, Visual.IsVisibleProperty, XamlIlHelpers.uqo());
            EndChild(dueIcon);

            var title = BeginChild(titlePanel, new TextBlock());
            BindPath(title, TextBlock.TextProperty, XamlIlHelpers.uqq());
            BindPath(title, TextBlock.ForegroundProperty, XamlIlHelpers.uqm());
            BindPath(title, TextBlock.TextDecorationsProperty, XamlIlHelpers.uqs());
            title.TextTrimming = TextTrimming.CharacterEllipsis;
            EndChild(title);
            EndChild(titlePanel);

            var secondColumn = AddCell(row, 2, XamlIlHelpers.uqu());
            secondColumn.TextTrimming = TextTrimming.CharacterEllipsis;
            EndChild(secondColumn);

            var thirdColumn = AddCell(row, 3, XamlIlHelpers.uqw());
            thirdColumn.TextTrimming = TextTrimming.CharacterEllipsis;
            EndChild(thirdColumn);

            var fourthColumn = AddCell(row, 4, XamlIlHelpers.uqy());
            fourthColumn.TextTrimming = TextTrimming.CharacterEllipsis;
            EndChild(fourthColumn);

            var fifthColumn = AddCell(row, 5, XamlIlHelpers.ura());
            // The fifth cell is right-aligned, with an 8-pixel gap before column 6, instead of
            // being trimmed like the other cells.
            fifthColumn.TextAlignment = TextAlignment.Right;
            fifthColumn.Margin = new Thickness(0, 0, 8, 0);
            EndChild(fifthColumn);

            var sixthColumn = AddCell(row, 6, XamlIlHelpers.urc());
            sixthColumn.TextTrimming = TextTrimming.CharacterEllipsis;
            EndChild(sixthColumn);

            var tagPanel = BeginChild(row, new StackPanel());
            Grid.SetColumn(tagPanel, 7);
            tagPanel.Orientation = Orientation.Horizontal;
            tagPanel.Spacing = 4;
            tagPanel.VerticalAlignment = VerticalAlignment.Center;
            // Clipping keeps swatches and tag text that overflow column 7 from drawing over column
            // 8.
            tagPanel.ClipToBounds = true;

            var tagColors = BeginChild(tagPanel, new ItemsControl());
            BindPath(tagColors, ItemsControl.ItemsSourceProperty, XamlIlHelpers.ure());
            tagColors.VerticalAlignment = VerticalAlignment.Center;
            tagColors.ItemsPanel = new global::Avalonia.Markup.Xaml.Templates.ItemsPanelTemplate
            {
                // The panel is not built here. A function pointer to Build_3 and the current
                // context are passed so the panel can be created when the ItemsControl needs it.
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_3, context)
            };
            var tagTemplate = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
            // The template sits on the parent stack only while its deferred content is set up, and
            // popping it leaves tagColors on top again. Items are expected to be IBrush values,
            // each rendered by Build_4.
            context.PushParent(tagTemplate);
            tagTemplate.DataType = typeof(IBrush);
            tagTemplate.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_4, context);
            context.PopParent();
            tagColors.ItemTemplate = tagTemplate;
            EndChild(tagColors);

            var tagText = BeginChild(tagPanel, new TextBlock());
            BindPath(tagText, TextBlock.TextProperty, XamlIlHelpers.urg());
            BindPath(tagText, TextBlock.ForegroundProperty, XamlIlHelpers.uqm());
            tagText.TextTrimming = TextTrimming.CharacterEllipsis;
            EndChild(tagText);
            EndChild(tagPanel);

            var lastColumn = BeginChild(row, new TextBlock());
            Grid.SetColumn(lastColumn, 8);
            BindPath(lastColumn, TextBlock.TextProperty, XamlIlHelpers.urj());
            BindPath(lastColumn, TextBlock.ForegroundProperty, XamlIlHelpers.uqm());
            lastColumn.VerticalAlignment = VerticalAlignment.Center;
            lastColumn.TextTrimming = TextTrimming.CharacterEllipsis;
            EndChild(lastColumn);

            EndChild(row);

            // Pops the root pushed before its children. EndInit on the root comes last, after
            // every child and the row have been ended.
            context.PopParent();
            ((ISupportInitialize)root).EndInit();
            return root;
        }
    }
}
