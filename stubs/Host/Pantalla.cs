// Part of the host stand-in (the phone's Xamarin.Forms platform): with no renderer to draw them,
// it lists what a page shows as text, and builds the rows of lists from their templates as a
// renderer would.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public static class Pantalla
    {
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> filas = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public static string Texto(Page pagina)
        {
            var texto = new StringBuilder("== " + pagina.Title + " (" + pagina.GetType().Name + ") ==\n");
            foreach (var elemento in Visibles(pagina))
            {
                var linea = Describir(elemento);
                if (!string.IsNullOrWhiteSpace(linea))
                    texto.AppendLine(linea);
            }
            return texto.ToString();
        }

        static string Describir(Element elemento)
        {
            switch (elemento)
            {
                case Label label: return label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                case Entry entry: return "[" + entry.Placeholder + ": " + (entry.IsPassword && entry.Text != null ? new string('*', entry.Text.Length) : entry.Text) + "]";
                case Editor editor: return "[" + editor.Placeholder + ": " + editor.Text + "]";
                case SearchBar barra: return "[buscar " + barra.Placeholder + ": " + barra.Text + "]";
                case Picker lista: return "<" + lista.Title + ": " + (lista.SelectedIndex >= 0 ? lista.Items[lista.SelectedIndex] : "") + "> {" + string.Join(" | ", lista.Items) + "}";
                case DatePicker calendario: return "<fecha: " + calendario.Date.ToString(calendario.Format ?? "d") + ">";
                case Button boton: return "(" + boton.Text + ")" + (boton.IsEnabled ? "" : " inactivo");
                case ViewCell _: return "-";
                case TextCell celda: return "- " + celda.Text + " " + celda.Detail;
                default: return null;
            }
        }

        /// <summary>The visible elements under root, in order, with the rows of its lists.</summary>
        public static IEnumerable<Element> Visibles(Element raiz)
        {
            foreach (var hijo in Hijos(raiz))
            {
                if (hijo is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return hijo;
                foreach (var nieto in Visibles(hijo))
                    yield return nieto;
            }
        }

        static IEnumerable<Element> Hijos(Element elemento)
        {
            switch (elemento)
            {
                case ListView lista:
                    var controlador = (IListViewController)lista;
                    return new[] { controlador.HeaderElement }.Concat(((ITemplatedItemsView<Cell>)lista).TemplatedItems)
                        .Concat(new[] { controlador.FooterElement }).Where(e => e != null);
                case ViewCell celda:
                    return celda.View == null ? Enumerable.Empty<Element>() : new Element[] { celda.View };
                case ItemsView coleccion:
                    return Filas(coleccion);
                case Page pagina when Shell.GetTitleView(pagina) is View titulo:
                    return new Element[] { titulo }.Concat(((IElementController)pagina).LogicalChildren);
                default:
                    return ((IElementController)elemento).LogicalChildren;
            }
        }

        /// <summary>A CollectionView's rows, made from its ItemTemplate once for each item.</summary>
        static IEnumerable<Element> Filas(ItemsView coleccion)
        {
            var hechas = filas.GetOrCreateValue(coleccion);
            var lista = new List<Element>();
            // A CollectionView with no ItemTemplate shows no rows here, whereas on a device
            // Xamarin.Forms shows each item's ToString() text.
            if (coleccion.ItemsSource == null || coleccion.ItemTemplate == null)
                return lista;
            foreach (var item in (IEnumerable)coleccion.ItemsSource)
            {
                if (!hechas.TryGetValue(item, out var vista))
                {
                    var plantilla = coleccion.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, coleccion) : coleccion.ItemTemplate;
                    vista = (View)plantilla.CreateContent();
                    vista.BindingContext = item;
                    vista.Parent = coleccion;
                    hechas[item] = vista;
                }
                lista.Add(vista);
            }
            return lista;
        }
    }
}
