/*
 * Builds the catalogue of supported intercom models while services are being registered.
 * AddIntercomIntegration creates one IntercomModelManager, registers that exact object as a
 * singleton and returns it. The vendor methods take that same manager and append their fixed model
 * lists to it through Register. Callers must therefore call AddIntercomIntegration first and pass
 * its result to each vendor method. The container hands out the same object, so every model
 * appended this way is visible to any consumer that resolves the manager. The vendor methods
 * return the service collection so their calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;


namespace ProtectorNet.Intercoms.Abstract;

/// <summary>
/// None of these methods checks its arguments. A null manager passed to a vendor method fails with
/// a NullReferenceException when Register is called on it.
/// </summary>
public static class DIExtensions
{
    /// <summary>
    /// Returns the manager rather than the collection, so a fluent chain stops here but the caller
    /// gets the object the vendor methods need. Each call creates a fresh manager and adds another
    /// singleton registration. When a single IntercomModelManager is resolved,
    /// Microsoft.Extensions.DependencyInjection returns the last registration, so models added to
    /// an earlier manager would not be seen through the container.
    /// </summary>
    public static IntercomModelManager AddIntercomIntegration( this IServiceCollection serviceCollection )
    {
        // The manager starts with an empty list and holds nothing until a vendor method registers
        // models.
        var result = new IntercomModelManager();
        // Registering a ready-made instance rather than a type means the container never
        // constructs its own manager. Register calls made on this object later, even after the
        // service provider is built, stay visible to consumers.
        serviceCollection.AddSingleton( result );

        // The caller keeps this reference to pass into AddBasIPIntercomIntegration and
        // AddAkuvoxIntercomIntegration.
        return result;
    }

    /// <summary>
    /// Appends the fixed BasIP catalogue of 34 entries: 24 apartment panels, 10 multi-button panels
    /// and one single-button unit. The multi-button panels have ButtonCount 2, 4, 6, 8 or 12.
    /// Nothing is added to the service collection; it is only passed back. Register does not remove
    /// duplicates, so calling this twice appends all 34 entries again, giving 68.
    /// </summary>
    public static IServiceCollection AddBasIPIntercomIntegration( this IServiceCollection serviceCollection,
        IntercomModelManager modelManager )
    {
        // A new list is built on every call, and AddRange copies its elements into the manager's
        // own list. The manager keeps the IntercomModel objects but not this list.
        modelManager.Register( new List<IntercomModel>
        {
            new IntercomModel
            {
                // Model is the lowercase device code without a hyphen, and Name is the display
                // label. Description is never set in these catalogues, so it stays null.
                // ButtonCount is set only on MultiButton entries, so apartment panels and the
                // AV-04SDI single-button entry keep it null.
                Model           = "aa07fb",
                Name            = "Bas-IP AA-07FB",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa12fb",
                Name            = "Bas-IP AA-12FB",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa12fb2m",
                Name            = "Bas-IP AA-12FB2M",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa14fb",
                Name            = "Bas-IP AA-14FB",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa14fbs",
                Name            = "Bas-IP AA-14FBS",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa14fbis",
                Name            = "Bas-IP AA-14FBIS",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa07",
                Name            = "Bas-IP AA-07",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa07b",
                Name            = "Bas-IP AA-07B",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa07bc",
                Name            = "Bas-IP AA-07BC",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa07bv",
                Name            = "Bas-IP AA-07BV",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa07mf",
                Name            = "Bas-IP AA-07MF",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa09b",
                Name            = "Bas-IP AA-09B",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa09bv",
                Name            = "Bas-IP AA-09BV",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa09e",
                Name            = "Bas-IP AA-09E",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa11b",
                Name            = "Bas-IP AA-11B",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa11bv",
                Name            = "Bas-IP AA-11BV",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa11e",
                Name            = "Bas-IP AA-11E",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa11m",
                Name            = "Bas-IP AA-11M",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa12",
                Name            = "Bas-IP AA-12",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa12b",
                Name            = "Bas-IP AA-12B",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "aa12bm",
                Name            = "Bas-IP AA-12BM",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "bi02fb",
                Name            = "Bas-IP BI-02FB",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 2
            },

            new IntercomModel
            {
                Model           = "bi04fb",
                Name            = "Bas-IP BI-04FB",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 4
            },

            new IntercomModel
            {
                Model           = "bi06fb",
                Name            = "Bas-IP BI-06FB",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 6
            },

            new IntercomModel
            {
                Model           = "bi08fb",
                Name            = "Bas-IP BI-08FB",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 8
            },

            new IntercomModel
            {
                Model           = "bi12fb",
                Name            = "Bas-IP BI-12FB",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 12
            },

            new IntercomModel
            {
                Model           = "bi02f",
                Name            = "Bas-IP BI-02F",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 2
            },

            new IntercomModel
            {
                Model           = "bi04f",
                Name            = "Bas-IP BI-04F",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 4
            },

            new IntercomModel
            {
                Model           = "bi06f",
                Name            = "Bas-IP BI-06F",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 6
            },

            new IntercomModel
            {
                Model           = "bi08f",
                Name            = "Bas-IP BI-08F",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 8
            },

            new IntercomModel
            {
                Model           = "bi12f",
                Name            = "Bas-IP BI-12F",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.MultiButton,
                ButtonCount     = 12
            },

            new IntercomModel
            {
                Model           = "av04sdi",
                Name            = "Bas-IP AV-04SDI",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.SingleButton
            },

            new IntercomModel
            {
                Model           = "av08fbil",
                Name            = "Bas-IP AV-08FBIL",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "av09kfbi",
                Name            = "Bas-IP AV-09KFBI",
                IntegrationType = IntercomIntegrationType.BasIP,
                Type            = IntercomInterfaceType.ApartmentPanel
            }
        } );

        // Returns the same collection unchanged, so calls can be chained, for example
        // services.AddBasIPIntercomIntegration(m).AddAkuvoxIntercomIntegration(m).
        return serviceCollection;
    }

    /// <summary>
    /// Appends eight Akuvox entries, all of them apartment panels with ButtonCount left null. The
    /// order of the vendor calls only changes positions in the shared list. With BasIP registered
    /// first, indexes 0 to 33 hold BasIP models and indexes 34 to 41 hold Akuvox models; with
    /// Akuvox first, the two blocks swap.
    /// </summary>
    public static IServiceCollection AddAkuvoxIntercomIntegration( this IServiceCollection serviceCollection,
        IntercomModelManager modelManager )
    {
        // The region markers only group entries for the editor and have no effect on the list or
        // its order.
        modelManager.Register( new List<IntercomModel>
        {
            #region Akuvox Facecode X915 models

            new IntercomModel
            {
                // Akuvox Model keys keep uppercase letters, and one of them contains spaces,
                // unlike the lowercase BasIP keys; nothing here normalises case. For the "X915S
                // HID iClass" entry, Model and Name differ ("X915 HID iClass"), so a lookup by
                // Model and a lookup by Name give different results for it.
                Model           = "X915",
                Name            = "X915",
                IntegrationType = IntercomIntegrationType.Akuvox,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "X915S HID iClass",
                Name            = "X915 HID iClass",
                IntegrationType = IntercomIntegrationType.Akuvox,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "X915S",
                Name            = "X915S",
                IntegrationType = IntercomIntegrationType.Akuvox,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "S539",
                Name            = "S539",
                IntegrationType = IntercomIntegrationType.Akuvox,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "X916",
                Name            = "X916",
                IntegrationType = IntercomIntegrationType.Akuvox,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "X916S",
                Name            = "X916S",
                IntegrationType = IntercomIntegrationType.Akuvox,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            #endregion

            #region Akuvox R29 models

            new IntercomModel
            {
                Model           = "R29",
                Name            = "R29",
                IntegrationType = IntercomIntegrationType.Akuvox,
                Type            = IntercomInterfaceType.ApartmentPanel
            },

            new IntercomModel
            {
                Model           = "R29S",
                Name            = "R29S",
                IntegrationType = IntercomIntegrationType.Akuvox,
                Type            = IntercomInterfaceType.ApartmentPanel
            }

            #endregion
        } );

        // As with the BasIP method, the unchanged collection is returned for chaining.
        return serviceCollection;
    }
}
