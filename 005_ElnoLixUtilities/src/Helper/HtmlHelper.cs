/*
 * Adds extension methods to MVC view helpers that build markup with the stock link, label,
 * dropdown and textbox helpers and then adjust the rendered string. The link methods pass a GUID
 * as the link text and swap in the caller's text afterwards, so that text reaches the page
 * unencoded. The enum dropdown reads the property's metadata and unwraps a nullable type through
 * GetNonNullableModelType. It then builds one list item per enum value before handing off to
 * DropDownListFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;
using System.Web.Mvc.Html;
using System.Web.Routing;

namespace ElnoLix.Utilities.Helper
{
    public static class HtmlHelper
    {
        public static MvcHtmlString RawActionLink(this AjaxHelper ajaxHelper, string linkText, string actionName
            , string controllerName, object routeValues, AjaxOptions ajaxOptions, object htmlAttributes)
        {
            string placeholder = Guid.NewGuid().ToString(); // we use of placeholder because of the LinkExtensions.ActionLink encodes the link
            MvcHtmlString link = AjaxExtensions.ActionLink(ajaxHelper, placeholder, actionName, controllerName, routeValues, ajaxOptions, htmlAttributes);
            // Every occurrence of the GUID in the rendered anchor is replaced, so linkText may
            // hold markup such as an icon element and is inserted exactly as given.
            return MvcHtmlString.Create(link.ToString().Replace(placeholder, linkText));
        }

        /// <summary>
        /// Uses the same placeholder approach as the Ajax overload but renders a plain anchor, and
        /// route values and attributes default to none.
        /// </summary>
        public static MvcHtmlString RawActionLink<T>(this System.Web.Mvc.HtmlHelper<T> htmlHelper, string linkText, string actionName
            , string controllerName, object routeValues = null, object htmlAttributes = null)
        {
            string placeholder = Guid.NewGuid().ToString(); // we use of placeholder because of the LinkExtensions.ActionLink encodes the link
            MvcHtmlString link = LinkExtensions.ActionLink(htmlHelper, placeholder, actionName, controllerName, routeValues, htmlAttributes);
            return MvcHtmlString.Create(link.ToString().Replace(placeholder, linkText));
        }

        public static MvcHtmlString RawLabelFor<TModel, TValue>(this System.Web.Mvc.HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, string labetText, object htmlAttributes)
        {
            ModelMetadata metaData = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            var htmlFieldName = ExpressionHelper.GetExpressionText(expression);
            // The name falls back from display name to property name to the last dotted segment of
            // the expression text, so m => m.Address.City with no display name resolves to City.
            string labelText = metaData.DisplayName ?? metaData.PropertyName ?? htmlFieldName.Split('.').Last();

            if (String.IsNullOrEmpty(labelText))
            {
                return MvcHtmlString.Create(string.Empty);
            }

            var tag = new TagBuilder("label");
            var htmlAttributesFromParameter = System.Web.Mvc.HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes);
            tag.MergeAttributes(htmlAttributesFromParameter);
            tag.Attributes.Add("for", html.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldId(htmlFieldName));
            tag.SetInnerText(labelText);
            // This overwrites the encoded text set just above, so the label shows labetText as raw
            // HTML and labelText only decides whether any label is rendered.
            tag.InnerHtml = labetText;

            return MvcHtmlString.Create(tag.ToString(TagRenderMode.Normal));
        }

        public static HtmlString CustomEnumDropDownListFor<TModel, TEnum>(
            this System.Web.Mvc.HtmlHelper<TModel> htmlHelper,
            Expression<Func<TModel, TEnum>> expression,
            string defaultValue)
        {
            return CustomEnumDropDownListFor<TModel, TEnum>(htmlHelper, expression, defaultValue, null);
        }

        public static HtmlString CustomEnumDropDownListFor<TModel, TEnum>(
            this System.Web.Mvc.HtmlHelper<TModel> htmlHelper,
            Expression<Func<TModel, TEnum>> expression,
            string defaultValue,
            object htmlAttributes)
        {
            ModelMetadata metaData = ModelMetadata.FromLambdaExpression(expression, htmlHelper.ViewData);
            Type enumType = GetNonNullableModelType(metaData);
            Array enumValues = Enum.GetValues(enumType);

            IEnumerable<SelectListItem> items = new List<SelectListItem>();

            // Each item shows the value's description text, posts the value's name, and is
            // selected when it equals the current model value.
            foreach (Enum enumValue in enumValues)
            {
                var listItems = new List<SelectListItem> { new SelectListItem
                {
                    Text = TypeHelper.ToDescription(enumValue),
                    Value = enumValue.ToString(),
                    Selected = enumValue.Equals(metaData.Model)
                } };

                items = items.Concat(listItems);
            }

            // A non-empty defaultValue goes to the overload taking an option label, which adds it
            // as a first choice with an empty value.
            if (string.IsNullOrEmpty(defaultValue))
            {
                return htmlHelper.DropDownListFor(expression, items, htmlAttributes);
            }

            return htmlHelper.DropDownListFor(expression, items, defaultValue, htmlAttributes);
        }

        public static MvcHtmlString TimeFor<TModel, TProperty>(this System.Web.Mvc.HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression, object htmlAttributes)
        {
            MvcHtmlString input = InputExtensions.TextBoxFor(html, expression, htmlAttributes);
            // Only the literal type="text" attribute that the textbox helper emits is swapped, so
            // the other rendered attributes stay as they were.
            return new MvcHtmlString(input.ToHtmlString().Replace("type=\"text\"", "type=\"time\""));
        }

        /// <summary>
        /// Returns the underlying type for a nullable model such as MyEnum? so that Enum.GetValues
        /// receives the enum type itself, and other types pass through unchanged.
        /// </summary>
        private static Type GetNonNullableModelType(ModelMetadata modelMetadata)
        {
            Type realModelType = modelMetadata.ModelType;

            Type underlyingType = Nullable.GetUnderlyingType(realModelType);
            if (underlyingType != null)
            {
                realModelType = underlyingType;
            }
            return realModelType;
        }
    }
}
