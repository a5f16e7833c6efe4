/*
 * Parses the command line into a tree of switches (object kind, verb, subcommand) and runs the
 * first handler that matches, to read, edit or list charts, maps and images in a library. Each
 * handler reads its Ids and names from the arguments first. It then opens a library data store,
 * finds the owning project, and reads or changes criteria or settings through VizManager or a
 * settings helper before saving the library. Maps and images share one set of helpers that an
 * isMap flag switches between, while charts keep y-axis and x-axis criteria under the keys
 * "Criteria" and "CriteriaXVariable". Panel and data listings first replace the project's result
 * scenarios with those named in --sids, because the layout, iteration and timestep lookups read
 * the active results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using PelbeRex.Core;

/// <summary>
/// Console front end that dispatches --chart, --map and --image commands to create, list and edit
/// visualizations stored in a library.
/// </summary>
class CommandLineApplication : PelbeRexConsole
{
    #region Constructors

    /// <summary>
    /// All work happens inside the constructor. The raw arguments go to the base class first, and
    /// the dispatch below reads them back through GetArguments and the argument helpers.
    /// </summary>
    public CommandLineApplication(String[] args) :
        base(args)
    {
        // With no arguments the banner and usage are printed and nothing else runs.
        if (this.GetArguments().Count() == 0)
        {
            Console.WriteLine("PelbeRex Visualization Console");
            Console.WriteLine("Copyright (C) 2007-2026 ObdaRix, Ltd.  All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("usage: PelbeRex.VizConsole.exe [command][argument, argument, ...]");
            // Returning here skips all dispatch, so an empty command line never reaches
            // HelpOrAdditionalArg.
            return;
        }

        // The first matching command handles the call; only when none match is help or an
        // additional-argument error produced.
        if (this.HandleSwitchArgument("chart", HandleChart))
        {
            return;
        }

        if (this.HandleSwitchArgument("map", HandleMap))
        {
            return;
        }

        if (this.HandleSwitchArgument("image", HandleImage))
        {
            return;
        }

        // Reached only when none of the three top-level switches matched; MainHelp is passed as
        // the help printer for this level.
        this.HelpOrAdditionalArg(MainHelp);
    }

    /// <summary>
    /// The help printers are static and read no state, which lets them be passed as delegates to
    /// HandleSwitchArgument and HelpOrAdditionalArg.
    /// </summary>
    private static void MainHelp()
    {
        Console.WriteLine("PelbeRex Visualization Console");
        Console.WriteLine("usage: PelbeRex.VizConsole.exe [command][argument, argument, ...]");
        Console.WriteLine();
        Console.WriteLine("  --chart  Performs an operation on a chart.");
        Console.WriteLine("  --map    Performs an operation on a map.");
        Console.WriteLine("  --image  Performs an operation on an image.");
        Console.WriteLine("  --help   Prints help for a command.");
    }

    #endregion

    #region Visualization commands

    /// <summary>
    /// Second level of the image tree. Each verb is paired with its own handler and a help printer
    /// given as the third argument, and unmatched input falls back to ImageHelp.
    /// </summary>
    private void HandleImage()
    {
        if (this.HandleSwitchArgument("create", ImageCreate, ImageCreateHelp)) return;
        if (this.HandleSwitchArgument("delete", ImageDelete, ImageDeleteHelp)) return;
        if (this.HandleSwitchArgument("list", ImageList, ImageListHelp)) return;
        if (this.HandleSwitchArgument("set", ImageSet, ImageSetHelp)) return;
        if (this.HandleSwitchArgument("clear", ImageClear, ImageClearHelp)) return;

        this.HelpOrAdditionalArg(ImageHelp);
    }

    /// <summary>
    /// Facet records are created after the data store is disposed and then saved with
    /// Library.Save(), outside any transaction scope, unlike delete and set.
    /// </summary>
    private void ImageCreate()
    {
        // Both arguments are read before the store is opened, so the library is opened only once
        // the name and project Id are in hand.
        String name = this.GetRequiredArgument("name");
        Int32 projectId = GetDatabaseIdArgument("pid");

        // Declared outside the using block because both are still needed after the data store has
        // been disposed.
        Project project;
        VizManagerItem newImage;

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            project = PelbeRexConsole.GetProject(projectId, dataStore.Library);

            VizManager vizManager = new VizManager();
            // false selects the image kind of file-based object; MapCreate passes true to the same
            // call.
            newImage = vizManager.CreateFileVizObject(name, false, project, dataStore);
        }

        // New images need their facet records in core_ImageFacet keyed by ImageId before they can
        // be laid out as panels.
        CoreShared.CreateNewFileVizFacetRecords(newImage.Id, project, "core_ImageFacet", "ImageId");

        // Uses the parameterless Save on the project's library, because the store used for
        // creation is already disposed at this point.
        project.Library.Save();

        // The new Id replaces {0}, so an image with Id 7 prints "Image Id is: 7".
        this.PrintQuiet("Image Id is: {0}", newImage.Id); 
    }

    private void ImageDelete()
    {
        // The Id is read before the confirmation prompt, so the prompt appears only after --iid
        // has been parsed.
        Int32 imageId = this.GetDatabaseIdArgument("iid");

        // Nothing has been opened yet when the user declines, so returning here changes nothing.
        if (!this.PromptUserYesNo("Are you sure you want to delete the specified image?")) return;

        // The scope wraps the data store, so the store is disposed before Complete runs and the
        // scope is closed last.
        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                VizManager vizManager = new VizManager();
                // The owning project is looked up from the image Id itself, which is why deletion
                // needs no --pid.
                Project project = vizManager.GetFileVizProject(imageId, false, dataStore.Library);
                vizManager.DeleteFileVizObject(imageId, false, project);
                // Save is given the same open store that the project lookup and the deletion used.
                dataStore.Library.Save(dataStore);

                this.PrintQuiet("Image deleted: {0}", imageId); 
            }

            // Complete is reached only if deletion and save both succeed; an exception skips it
            // and the scope rolls back.
            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Every list subcommand uses ImageListHelp as its help printer, so asking for help under any
    /// of them shows the full list help.
    /// </summary>
    private void ImageList()
    {
        if (this.HandleSwitchArgument("images", ImageListImages, ImageListHelp)) return;
        if (this.HandleSwitchArgument("variables", ImageListVariables, ImageListHelp)) return;
        if (this.HandleSwitchArgument("criteria", ImageListCriteria, ImageListHelp)) return;
        if (this.HandleSwitchArgument("panels", ImageListPanels, ImageListHelp)) return;

        this.HelpOrAdditionalArg(ImageListHelp);
    }

    /// <summary>
    /// Opens the library with OpenLibrary rather than a disposable data store, and nothing is
    /// saved, so no transaction scope is used.
    /// </summary>
    private void ImageListImages()
    {
        Int32 projectId = GetDatabaseIdArgument("pid");
        Library library = this.OpenLibrary();

        List<String[]> output = new List<String[]>();
        // When present, the header is the first entry of output, and its four captions line up
        // with the four cells that each item adds below.
        if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Id", "Name", "IsPublish", "IsReadOnly" });

        Project project = PelbeRexConsole.GetProject(projectId, library);

        VizManager vizManager = new VizManager();
        // false requests images; MapListMaps makes the same call with true.
        List<VizManagerFileBasedObject> items = vizManager.GetFileVizObjects(false, project);

        foreach (VizManagerFileBasedObject item in items)
        {
            String isPublish = item.IsPublish ? "Yes" : "No";
            String isReadOnly = item.IsReadOnly ? "Yes" : "No";
            output.Add(new String[] { Convert.ToString(item.Id), item.Name, isPublish, isReadOnly });
        }

        this.WriteOrPrint(output);
    }

    /// <summary>
    /// Lists the variables of a project rather than of one image, which is why it takes --pid and
    /// not --iid.
    /// </summary>
    private void ImageListVariables()
    {
        Int32 projectId = GetDatabaseIdArgument("pid");

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();
            Project project = PelbeRexConsole.GetProject(projectId, dataStore.Library);
            // The open store is passed so the variable lookup reads through it; everything that
            // uses the store stays inside this using block.
            List<FileVizVariable> variables = vizManager.GetFileVizVariables(false, project, dataStore);

            List<String[]> output = new List<String[]>();
            if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Name", "DisplayName", "Datasheet", "Column", "Filter" });

            // Sorting by Name uses the current culture's string comparison.
            variables.Sort((i1, i2) => i1.Name.CompareTo(i2.Name));

            foreach (FileVizVariable variable in variables)
            {
                // Only FilterColumn goes through FormatNullableString, so a null there prints
                // "N/A"; the other fields are written as they come back.
                output.Add(new String[] { variable.Name, variable.DisplayName, variable.DataSheetName, variable.ColumnName, FormatNullableString(variable.FilterColumn) });
            }

            this.WriteOrPrint(output);
        }
    }

    /// <summary>
    /// Hands the image Id to the shared map and image lister with isMap false; the lister does not
    /// read the object Id from the arguments itself.
    /// </summary>
    private void ImageListCriteria()
    {
        Int32 imageId = this.GetDatabaseIdArgument("iid");
        ListFileVizCriteria(imageId, false);
    }

    /// <summary>
    /// The panel listing also needs --sids, which the shared helper reads through
    /// GetResultScenarios, and it accepts an optional --iter.
    /// </summary>
    private void ImageListPanels()
    {
        Int32 imageId = this.GetDatabaseIdArgument("iid");
        ListFileVizPanels(imageId, false);
    }

    /// <summary>
    /// The variable subcommand is a switch, while publish and readonly take a value such as
    /// --publish=yes.
    /// </summary>
    private void ImageSet()
    {
        if (this.HandleSwitchArgument("variable", ImageSetVariable, ImageSetHelp)) return;
        if (this.HandleArgument("publish", ImageSetPublish, ImageSetHelp)) return;
        if (this.HandleArgument("readonly", ImageSetReadOnly, ImageSetHelp)) return;

        this.HelpOrAdditionalArg(ImageSetHelp);
    }

    /// <summary>
    /// Selects one variable in the image's criteria and writes the criteria back inside a
    /// transaction scope.
    /// </summary>
    private void ImageSetVariable()
    {
        Int32 imageId = this.GetDatabaseIdArgument("iid");
        String variableName = this.GetRequiredArgument("var");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // Get the variable

                VizManager vizManager = new VizManager();
                // The project is taken from the image Id, so the variable is looked up in the
                // image's own project.
                Project project = vizManager.GetFileVizProject(imageId, false, dataStore.Library);

                // The variable record supplies the name used for selection and, for item-based
                // variables, the item Id and item source used below.
                FileVizVariable variable = vizManager.GetFileVizVariable(variableName, false, project, dataStore);

                // Set the selected criteria

                FileVizCriteria criteria = vizManager.GetFileVizCriteria(imageId, false, dataStore.Library);

                // Variables with an item source are selected together with their item Id; plain
                // variables are selected by name alone.
                if (variable.ItemSource != null)
                {
                    criteria.SelectVariable(variable.Name, variable.ItemId, variable.ItemSource, true);
                }
                else
                {
                    criteria.SelectVariable(variable.Name, true);
                }

                // The criteria are handed back to the project before Save, since the selection
                // above was made only on the criteria object.
                vizManager.SetFileVizCriteria(imageId, false, criteria, project);
                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Reads the value before the Id, while ImageSetReadOnly reads them the other way round; in
    /// both cases both are parsed before the store opens.
    /// </summary>
    private void ImageSetPublish()
    {
        // GetYesNoArgument accepts only lowercase "yes" or "no"; "Yes" or "true" is rejected.
        Boolean newValue = GetYesNoArgument("publish");
        Int32 imageId = this.GetDatabaseIdArgument("iid");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // Finds the project through CoreShared with the core_Image table name, while the
                // variable commands go through VizManager.
                Project project = CoreShared.GetFileVizProject(imageId, dataStore.Library, "core_Image");

                // The helper addresses one record: the core_Image table, this image Id, in the
                // project just found.
                VizSettingsHelper helper = new VizSettingsHelper("core_Image", imageId, project);
                // IsPublish is written as a Boolean field, and the Save below writes the change to
                // the library.
                helper.SetBool("IsPublish", newValue);

                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    private void ImageSetReadOnly()
    {
        Int32 imageId = this.GetDatabaseIdArgument("iid");
        Boolean newValue = GetYesNoArgument("readonly");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                Project project = CoreShared.GetFileVizProject(imageId, dataStore.Library, "core_Image");

                VizSettingsHelper helper = new VizSettingsHelper("core_Image", imageId, project);
                // Read-only status has its own SetReadOnly call rather than SetBool with a field
                // name, unlike the publish flag.
                helper.SetReadOnly(newValue);

                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Offers two clear modes: one variable, or one item of it, through --variable; or the whole
    /// criteria set through --criteria.
    /// </summary>
    private void ImageClear()
    {
        if (this.HandleSwitchArgument("variable", ImageClearVariable, ImageClearHelp)) return;
        if (this.HandleSwitchArgument("criteria", ImageClearCriteria, ImageClearHelp)) return;

        this.HelpOrAdditionalArg(ImageClearHelp);
    }

    /// <summary>
    /// --var may be a plain variable name or a hyphenated name-item selector; ClearFileVizVariable
    /// decides which path to take.
    /// </summary>
    private void ImageClearVariable()
    {
        Int32 imageId = this.GetDatabaseIdArgument("iid");
        String variableName = this.GetRequiredArgument("var");
        ClearFileVizVariable(imageId, false, variableName);
    }

    /// <summary>
    /// Clears every selection for the image, so no --var is read.
    /// </summary>
    private void ImageClearCriteria()
    {
        Int32 imageId = this.GetDatabaseIdArgument("iid");
        ClearFileVizCriteria(imageId, false);
    }

    /// <summary>
    /// The help text is fixed and reads no arguments, so it prints the same whatever --lib or Id is
    /// given.
    /// </summary>
    private static void ImageHelp()
    {
        Console.WriteLine("Performs an operation on an image");
        Console.WriteLine("usage: --image [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --create  Creates an image.");
        Console.WriteLine("  --delete  Deletes an image.");
        Console.WriteLine("  --list    Lists images and image data.");
        Console.WriteLine("  --set     Sets an image property.");
        Console.WriteLine("  --clear   Clears an image property.");
        Console.WriteLine("  --help    Prints help for a command.");
    }

    private static void ImageCreateHelp()
    {
        Console.WriteLine("Creates a new image");
        Console.WriteLine("usage: --image --create [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --lib=name   The library file name.");
        Console.WriteLine("  --pid=id     The project Id.");
        Console.WriteLine("  --name=name  The name for the image.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --image --create --lib=mylib.ssim --pid=1 --name=\"New Image\"");
    }

    private static void ImageDeleteHelp()
    {
        Console.WriteLine("Deletes an image");
        Console.WriteLine("usage: --image --delete [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --lib=name  The library file name.");
        Console.WriteLine("  --iid=id    The image Id.");
        Console.WriteLine("  --force     Deletes without prompting.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --image --delete --lib=mylib.ssim --iid=1");
        Console.WriteLine("  --image --delete --lib=mylib.ssim --iid=1 --force");
    }

    /// <summary>
    /// Lists --sids and --iter, which only the panels subcommand reads, next to --pid and --iid,
    /// which the other subcommands read.
    /// </summary>
    private static void ImageListHelp()
    {
        Console.WriteLine("Lists images and image data");
        Console.WriteLine("usage: --image --list [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --image --list --images     Lists the images for a project.");
        Console.WriteLine("  --image --list --variables  Lists the available variables for an image.");
        Console.WriteLine("  --image --list --criteria   Lists the selected criteria for an image.");
        Console.WriteLine("  --image --list --panels     Lists the panels for an image.");
        Console.WriteLine();
        Console.WriteLine("  --lib=name                  The library file name.");
        Console.WriteLine("  --pid=id                    The project Id.");
        Console.WriteLine("  --iid=id                    The image Id.");
        Console.WriteLine("  --sids=ids                  The result scenario Ids.  [Separate multiple Ids with commas]");
        Console.WriteLine("  --iter=value                The iteration to use.");
        Console.WriteLine("  --file=name                 The output file name.     [Optional. STDOUT is the default.]");
        Console.WriteLine("  --noheaders                 Omit column headers.");
        Console.WriteLine("  --csv                       Formats output as CSV.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --image --list --images --lib=mylib.ssim --pid=1");
        Console.WriteLine("  --image --list --variables --lib=mylib.ssim --pid=1");
        Console.WriteLine("  --image --list --criteria --lib=mylib.ssim --iid=4");
        Console.WriteLine("  --image --list --panels --lib=mylib.ssim --iid=4 --sids=1,2,3");
        Console.WriteLine("  --image --list --panels --lib=mylib.ssim --iid=4 --sids=1,2,3 --iter=5");
    }

    /// <summary>
    /// Publish and readonly are shown as --publish=yes style values in the example, matching the
    /// HandleArgument routing in ImageSet.
    /// </summary>
    private static void ImageSetHelp()
    {
        Console.WriteLine("Sets an image property");
        Console.WriteLine("usage: --image --set [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --image --set --variable  Sets an image variable.");
        Console.WriteLine("  --image --set --publish   Sets the publish status of an image. Options: yes/no");
        Console.WriteLine("  --image --set --readonly  Sets the read-only status of an image. Options: yes/no");
        Console.WriteLine();
        Console.WriteLine("  --lib=name                The library file name.");
        Console.WriteLine("  --iid=id                  The image Id.");
        Console.WriteLine("  --var=name                The variable name.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --image --set --variable --lib=mylib.ssim --iid=3 --var=pkg_imagevar1");
        Console.WriteLine("  --image --set --lib=mylib.ssim --iid=3 --readonly=yes ");
    }

    private static void ImageClearHelp()
    {
        Console.WriteLine("Clears an image property");
        Console.WriteLine("usage: --image --clear [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --image --clear --variable  Clears an image variable.");
        Console.WriteLine("  --image --clear --criteria  Clears all image criteria.");
        Console.WriteLine();
        Console.WriteLine("  --lib=name                  The library file name.");
        Console.WriteLine("  --iid=id                    The image Id.");
        Console.WriteLine("  --var=name                  The variable name.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --image --clear --variable --lib=mylib.ssim --iid=3 --var=pkg_imagevar1");
        Console.WriteLine("  --image --clear --criteria --lib=mylib.ssim --iid=3");
    }

    /// <summary>
    /// Same verbs as HandleImage, routed to the map handlers and map help printers.
    /// </summary>
    private void HandleMap()
    {
        if (this.HandleSwitchArgument("create", MapCreate, MapCreateHelp)) return;
        if (this.HandleSwitchArgument("delete", MapDelete, MapDeleteHelp)) return;
        if (this.HandleSwitchArgument("list", MapList, MapListHelp)) return;
        if (this.HandleSwitchArgument("set", MapSet, MapSetHelp)) return;
        if (this.HandleSwitchArgument("clear", MapClear, MapClearHelp)) return;

        this.HelpOrAdditionalArg(MapHelp);
    }

    /// <summary>
    /// Mirrors ImageCreate with isMap true. The map is created inside a store that is then
    /// disposed, after which facet records are added and the library is saved without a transaction
    /// scope.
    /// </summary>
    private void MapCreate()
    {
        String name = this.GetRequiredArgument("name");
        Int32 projectId = GetDatabaseIdArgument("pid");

        Project project;
        VizManagerItem newMap;

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            project = PelbeRexConsole.GetProject(projectId, dataStore.Library);

            VizManager vizManager = new VizManager();
            // true marks the object as a map; false is used for images throughout.
            newMap = vizManager.CreateFileVizObject(name, true, project, dataStore);
        }

        // Maps need facet records in core_MapFacet keyed by MapId, created after the map exists so
        // its Id is known.
        CoreShared.CreateNewFileVizFacetRecords(newMap.Id, project, "core_MapFacet", "MapId");

        // Parameterless Save, as in ImageCreate, because the store used for creation has been
        // disposed.
        project.Library.Save();

        this.PrintQuiet("Map Id is: {0}", newMap.Id); 
    }


    /// <summary>
    /// Same flow as ImageDelete, keyed by --mid and with isMap true for both the project lookup and
    /// the deletion.
    /// </summary>
    private void MapDelete()
    {
        Int32 mapId = this.GetDatabaseIdArgument("mid");

        // Declining returns before any transaction scope or store is opened, so nothing changes.
        if (!this.PromptUserYesNo("Are you sure you want to delete the specified map?")) return;

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                VizManager vizManager = new VizManager();
                Project project = vizManager.GetFileVizProject(mapId, true, dataStore.Library);
                vizManager.DeleteFileVizObject(mapId, true, project);
                dataStore.Library.Save(dataStore);

                this.PrintQuiet("Map deleted: {0}", mapId); 
            }

            // Reached only after the deletion and the save have both returned; otherwise the scope
            // is disposed without being completed.
            transactionScope.Complete();
        }
    }

    /// <summary>
    /// The first list subcommand is --maps rather than --images; the other three match the image
    /// list.
    /// </summary>
    private void MapList()
    {
        if (this.HandleSwitchArgument("maps", MapListMaps, MapListHelp)) return;
        if (this.HandleSwitchArgument("variables", MapListVariables, MapListHelp)) return;
        if (this.HandleSwitchArgument("criteria", MapListCriteria, MapListHelp)) return;
        if (this.HandleSwitchArgument("panels", MapListPanels, MapListHelp)) return;

        this.HelpOrAdditionalArg(MapListHelp);
    }

    private void MapListMaps()
    {
        Int32 projectId = this.GetDatabaseIdArgument("pid");
        Library library = this.OpenLibrary();

        List<String[]> output = new List<String[]>();
        if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Id", "Name", "IsPublish", "IsReadOnly" });

        Project project = PelbeRexConsole.GetProject(projectId, library);

        VizManager vizManager = new VizManager();
        // true requests maps from the same call that ImageListImages makes with false.
        List<VizManagerFileBasedObject> items = vizManager.GetFileVizObjects(true, project);

        foreach (VizManagerFileBasedObject item in items)
        {
            String isPublish = item.IsPublish ? "Yes" : "No";
            String isReadOnly = item.IsReadOnly ? "Yes" : "No";
            output.Add(new String[] { Convert.ToString(item.Id), item.Name, isPublish, isReadOnly });
        }

        this.WriteOrPrint(output);
    }

    private void MapListVariables()
    {
        Int32 projectId = this.GetDatabaseIdArgument("pid");

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();

            Project project = PelbeRexConsole.GetProject(projectId, dataStore.Library);
            List<FileVizVariable> variables = vizManager.GetFileVizVariables(true, project, dataStore);

            List<String[]> output = new List<String[]>();
            // Maps have one more column than images, ColorMapSource, which is formatted through
            // FormatNullableString like the filter column.
            if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Name", "DisplayName", "Datasheet", "Column", "Filter", "ColorMapSource" });

            // Same culture-sensitive sort on Name as in the image variable listing.
            variables.Sort((i1, i2) => i1.Name.CompareTo(i2.Name));

            foreach (FileVizVariable variable in variables)
            {
                output.Add(new String[] { variable.Name, variable.DisplayName, variable.DataSheetName, variable.ColumnName, FormatNullableString(variable.FilterColumn), FormatNullableString(variable.ColorMapSource) });
            }

            this.WriteOrPrint(output);
        }
    }

    private void MapListCriteria()
    {
        // Maps are addressed by --mid, so the shared criteria lister receives the map Id with
        // isMap true.
        Int32 mapId = this.GetDatabaseIdArgument("mid");
        ListFileVizCriteria(mapId, true);
    }

    private void MapListPanels()
    {
        Int32 mapId = this.GetDatabaseIdArgument("mid");
        ListFileVizPanels(mapId, true);
    }

    /// <summary>
    /// Maps accept --name in addition to the options that the image set command offers, so only
    /// maps can be renamed here.
    /// </summary>
    private void MapSet()
    {
        if (this.HandleSwitchArgument("variable", MapSetVariable, MapSetHelp)) return;
        // --name is both the subcommand and its value: HandleArgument matches it here, and
        // MapSetName reads the same argument as the new name.
        if (this.HandleArgument("name", MapSetName, MapSetHelp)) return;
        if (this.HandleArgument("publish", MapSetPublish, MapSetHelp)) return;
        if (this.HandleArgument("readonly", MapSetReadOnly, MapSetHelp)) return;

        this.HelpOrAdditionalArg(MapSetHelp);
    }

    /// <summary>
    /// Same as ImageSetVariable except for --mid and isMap true throughout.
    /// </summary>
    private void MapSetVariable()
    {
        Int32 mapId = this.GetDatabaseIdArgument("mid");
        String variableName = this.GetRequiredArgument("var");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // Get the variable

                VizManager vizManager = new VizManager();
                Project project = vizManager.GetFileVizProject(mapId, true, dataStore.Library);

                FileVizVariable variable = vizManager.GetFileVizVariable(variableName, true, project, dataStore);

                // Set the selected criteria

                FileVizCriteria criteria = vizManager.GetFileVizCriteria(mapId, true, dataStore.Library);

                // Same split as the image command: item-based variables are selected with their
                // item Id and item source, and plain ones by name.
                if (variable.ItemSource != null)
                {
                    criteria.SelectVariable(variable.Name, variable.ItemId, variable.ItemSource, true);
                }
                else
                {
                    criteria.SelectVariable(variable.Name, true);
                }

                vizManager.SetFileVizCriteria(mapId, true, criteria, project);
                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    private void MapSetName()
    {
        String newName = this.GetRequiredArgument("name");
        Int32 mapId = this.GetDatabaseIdArgument("mid");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                Project project = CoreShared.GetFileVizProject(mapId, dataStore.Library, "core_Map");

                VizSettingsHelper helper = new VizSettingsHelper("core_Map", mapId, project);
                // The name is written as a string field on the core_Map record through the
                // settings helper; the code shown makes no check for duplicate names.
                helper.SetString("Name", newName);

                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    private void MapSetPublish()
    {
        Boolean newValue = GetYesNoArgument("publish");
        Int32 mapId = this.GetDatabaseIdArgument("mid");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // The project comes from the core_Map table, the same table name passed to the
                // helper below; the two must name the same kind of object.
                Project project = CoreShared.GetFileVizProject(mapId, dataStore.Library, "core_Map");

                VizSettingsHelper helper = new VizSettingsHelper("core_Map", mapId, project);
                helper.SetBool("IsPublish", newValue);

                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    private void MapSetReadOnly()
    {
        Int32 mapId = this.GetDatabaseIdArgument("mid");
        Boolean newValue = GetYesNoArgument("readonly");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                Project project = CoreShared.GetFileVizProject(mapId, dataStore.Library, "core_Map");

                VizSettingsHelper helper = new VizSettingsHelper("core_Map", mapId, project);
                helper.SetReadOnly(newValue);

                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    private void MapClear()
    {
        if (this.HandleSwitchArgument("variable", MapClearVariable, MapClearHelp)) return;
        if (this.HandleSwitchArgument("criteria", MapClearCriteria, MapClearHelp)) return;

        this.HelpOrAdditionalArg(MapClearHelp);
    }

    /// <summary>
    /// Passes --var through unchanged; a hyphen in it switches ClearFileVizVariable to item-level
    /// clearing.
    /// </summary>
    private void MapClearVariable()
    {
        Int32 mapId = this.GetDatabaseIdArgument("mid");
        String variableName = this.GetRequiredArgument("var");
        ClearFileVizVariable(mapId, true, variableName);
    }

    /// <summary>
    /// Clears all criteria of the map inside the shared helper, which opens its own store and does
    /// not use a transaction scope.
    /// </summary>
    private void MapClearCriteria()
    {
        Int32 mapId = this.GetDatabaseIdArgument("mid");
        ClearFileVizCriteria(mapId, true);
    }

    private static void MapHelp()
    {
        Console.WriteLine("Performs an operation on a map");
        Console.WriteLine("usage: --map [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --create  Creates a map.");
        Console.WriteLine("  --delete  Deletes a map.");
        Console.WriteLine("  --list    Lists maps and map data.");
        Console.WriteLine("  --set     Sets a map property.");
        Console.WriteLine("  --clear   Clears a map property.");
        Console.WriteLine("  --help    Prints help for a command.");
    }

    private static void MapCreateHelp()
    {
        Console.WriteLine("Creates a new map");
        Console.WriteLine("usage: --map --create [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --lib=name   The library file name.");
        Console.WriteLine("  --pid=id     The project Id.");
        Console.WriteLine("  --name=name  The name for the map.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --map --create --lib=mylib.ssim --pid=1 --name=\"New Map\"");
    }

    private static void MapDeleteHelp()
    {
        Console.WriteLine("Deletes a map");
        Console.WriteLine("usage: --map --delete [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --lib=name  The library file name.");
        Console.WriteLine("  --mid=id    The map Id.");
        Console.WriteLine("  --force     Deletes without prompting.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --map --delete --lib=mylib.ssim --mid=1");
        Console.WriteLine("  --map --delete --lib=mylib.ssim --mid=1 --force");
    }

    /// <summary>
    /// Lists --sids and --iter for the panels subcommand alongside --pid and --mid for the others,
    /// mirroring the image list help.
    /// </summary>
    private static void MapListHelp()
    {
        Console.WriteLine("Lists maps and map data");
        Console.WriteLine("usage: --map --list [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --map --list --maps       Lists the maps for a project.");
        Console.WriteLine("  --map --list --variables  Lists the available variables for a map.");
        Console.WriteLine("  --map --list --criteria   Lists the selected criteria for a map.");
        Console.WriteLine("  --map --list --panels     Lists the panels for a map.");
        Console.WriteLine();
        Console.WriteLine("  --lib=name                The library file name.");
        Console.WriteLine("  --pid=id                  The project Id.");
        Console.WriteLine("  --mid=id                  The map Id.");
        Console.WriteLine("  --sids=ids                The result scenario Ids.  [Separate multiple Ids with commas]");
        Console.WriteLine("  --iter=value              The iteration to use.");
        Console.WriteLine("  --file=name               The output file name.     [Optional. STDOUT is the default.]");
        Console.WriteLine("  --noheaders               Omit column headers.");
        Console.WriteLine("  --csv                     Formats output as CSV.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --map --list --maps --lib=mylib.ssim --pid=1");
        Console.WriteLine("  --map --list --variables --lib=mylib.ssim --pid=1");
        Console.WriteLine("  --map --list --criteria --lib=mylib.ssim --mid=4");
        Console.WriteLine("  --map --list --panels --lib=mylib.ssim --mid=4 --sids=1,2,3");
        Console.WriteLine("  --map --list --panels --lib=mylib.ssim --mid=4 --sids=1,2,3 --iter=5");
    }

    private static void MapSetHelp()
    {
        Console.WriteLine("Sets a map property");
        Console.WriteLine("usage: --map --set [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --map --set --variable   Sets a map variable.");
        Console.WriteLine("  --map --set --name=name  Sets the name of a map.");
        Console.WriteLine("  --map --set --publish    Sets the publish status of a map. Options: yes/no");
        Console.WriteLine("  --map --set --readonly   Sets the read-only status of a map. Options: yes/no");
        Console.WriteLine();
        Console.WriteLine("  --lib=name               The library file name.");
        Console.WriteLine("  --mid=id                 The map Id.");
        Console.WriteLine("  --var=name               The variable name.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --map --set --variable --lib=mylib.ssim --mid=3 --var=pkg_mapvar1");
        Console.WriteLine("  --map --set --lib=mylib.ssim --mid=3 --readonly=yes ");
    }

    private static void MapClearHelp()
    {
        Console.WriteLine("Clears a map property");
        Console.WriteLine("usage: --map --clear [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --map --clear --variable  Clears a map variable.");
        Console.WriteLine("  --map --clear --criteria  Clears all map criteria.");
        Console.WriteLine();
        Console.WriteLine("  --lib=name               The library file name.");
        Console.WriteLine("  --mid=id                 The map Id.");
        Console.WriteLine("  --var=name               The variable name.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --map --clear --variable --lib=mylib.ssim --mid=3 --var=pkg_mapvar1");
        Console.WriteLine("  --map --clear --criteria --lib=mylib.ssim --mid=3");
    }

    /// <summary>
    /// Chart commands do not use the map and image helpers; charts keep separate x-axis and y-axis
    /// criteria sets.
    /// </summary>
    private void HandleChart()
    {
        if (this.HandleSwitchArgument("create", ChartCreate, ChartCreateHelp)) return;
        if (this.HandleSwitchArgument("delete", ChartDelete, ChartDeleteHelp)) return;
        if (this.HandleSwitchArgument("list", ChartList, ChartListHelp)) return;
        if (this.HandleSwitchArgument("set", ChartSet, ChartSetHelp)) return;
        if (this.HandleSwitchArgument("clear", ChartClear, ChartClearHelp)) return;

        this.HelpOrAdditionalArg(ChartHelp);
    }

    /// <summary>
    /// Unlike map and image creation, the whole create and save runs inside a transaction scope,
    /// and no facet records are created.
    /// </summary>
    private void ChartCreate()
    {
        String name = this.GetRequiredArgument("name");
        Int32 projectId = GetDatabaseIdArgument("pid");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                Project project = PelbeRexConsole.GetProject(projectId, dataStore.Library);

                VizManager vizManager = new VizManager();
                // CreateChart takes the open store, and the new chart's Id is printed below before
                // Complete is called.
                VizManagerItem chart = vizManager.CreateChart(name, project, dataStore);

                dataStore.Library.Save(dataStore);

                this.PrintQuiet("Chart Id is: {0}", chart.Id); 
            }

            transactionScope.Complete();
        }
    }

    private void ChartDelete()
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");

        if (!this.PromptUserYesNo("Are you sure you want to delete the specified chart?")) return;

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // The project is found through CoreShared.GetChartProject from the chart Id alone,
                // so no --pid is read.
                Project project = CoreShared.GetChartProject(chartId, dataStore.Library);

                VizManager vizManager = new VizManager();
                // DeleteChart takes the chart Id and project but not the store; the store is used
                // only for the save that follows.
                vizManager.DeleteChart(chartId, project);
                dataStore.Library.Save(dataStore);

                this.PrintQuiet("Chart deleted: {0}", chartId); 
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Null becomes "N/A" so that table cells are never empty.
    /// </summary>
    private static String FormatNullableInt(Int32? value)
    {
        if (value.HasValue)
        {
            // A value of 5 becomes "5"; only an empty nullable takes the "N/A" branch.
            return value.ToString();
        }
        else
        {
            return "N/A";
        }
    }

    /// <summary>
    /// An empty string passes through unchanged; only null becomes "N/A".
    /// </summary>
    private static String FormatNullableString(String value)
    {
        if (value == null)
        {
            return "N/A";
        }
        else
        {
            return value;
        }
    }

    /// <summary>
    /// An empty list prints "N/A"; a null list is not handled and would throw.
    /// </summary>
    private static String FormatStringList(List<String> value)
    {
        if (value.Count == 0)
        {
            return "N/A";
        }
        else
        {
            // A non-empty list is joined into one cell by CoreShared.CreatePipelinedString,
            // including a list with a single item.
            return CoreShared.CreatePipelinedString(value);
        }
    }

    /// <summary>
    /// Each Id in --sids must name an existing result scenario; every accepted scenario is marked
    /// active as a side effect even before the project check below runs.
    /// </summary>
    private ScenarioResultCollection GetResultScenarios(Library library)
    {
        // Get the result scenarios

        ScenarioResultCollection results = new ScenarioResultCollection();

        // Ids are handled in the order given; the first accepted scenario later serves as the
        // reference project for the same-project check.
        foreach (Int32 id in this.GetMultiDatabaseIdArgument("sids"))
        {
            // ThrowArgumentException is relied on to stop execution here; the indexer below
            // assumes the scenario exists.
            if (!library.Scenarios.Contains(id)) CoreShared.ThrowArgumentException("The scenario does not exist: {0}.", id);

            Scenario scenario = library.Scenarios[id];
            if (!scenario.IsResult) CoreShared.ThrowArgumentException("The scenario is not a result scenario: {0}.", id);

            // The scenario is marked active before it joins results, so it is already active if a
            // later Id in the list causes a throw.
            scenario.IsActive = true;
            results.Add(scenario);
        }

        // Ensure scenarios are from the same project

        foreach (Scenario scenario in results)
        {
            // Every scenario, including the first, is compared with results.First().Project. With
            // Ids 1, 2, 3 whose projects are A, A, B, the third pass throws. An empty result set
            // skips this loop, so First is never called on it.
            if (scenario.Project != results.First().Project)
            {
                CoreShared.ThrowArgumentException("All scenarios must belong to the same project.");
            }
        }

        return results;
    }

    /// <summary>
    /// The header row uses column captions, not column names. Each row writes one field per table
    /// column with commas between them and none trailing.
    /// </summary>
    private static void WriteCsv(StreamWriter writer, DataView view)
    {
        // Columns are taken from the underlying table, while rows come from the view, so rows
        // follow the view's sort order.
        DataTable table = view.Table;

        // Write the column names

        for (Int32 i = 0; i < table.Columns.Count; i++)
        {
            DataColumn column = table.Columns[i];
            writer.Write(CoreShared.CSVFormatString(column.Caption));
            // The separator follows every field but the last: with three columns, fields 0 and 1
            // get a comma and field 2 does not.
            if (i < table.Columns.Count - 1) writer.Write(",");
        }

        writer.WriteLine();

        // Write the data rows

        foreach (DataRowView item in view)
        {
            // Values are read from the underlying DataRow by column index, in the same order as
            // the header captions.
            var row = item.Row;

            for (Int32 i = 0; i < table.Columns.Count; i++)
            {
                Object value = row[i];

                // Null and DBNull values are written as an empty field, so the column count per
                // line stays the same.
                if (value != null && value != DBNull.Value)
                {
                    // Invariant culture keeps decimal points as "." so numbers do not collide with
                    // the comma separator under other locales.
                    writer.Write(CoreShared.CSVFormatString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
                }

                if (i < table.Columns.Count - 1) writer.Write(",");
            }

            writer.WriteLine();
        }
    }


    private static void ChartCreateHelp()
    {
        Console.WriteLine("Creates a new chart");
        Console.WriteLine("usage: --chart --create [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --lib=name   The library file name.");
        Console.WriteLine("  --pid=id     The project Id.");
        Console.WriteLine("  --name=name  The name for the chart.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --chart --create --lib=mylib.ssim --pid=1 --name=\"New Chart\"");
    }

    private static void ChartDeleteHelp()
    {
        Console.WriteLine("Deletes a chart");
        Console.WriteLine("usage: --chart --delete [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --lib=name  The library file name.");
        Console.WriteLine("  --cid=id    The chart Id.");
        Console.WriteLine("  --force     Deletes without prompting.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --chart --delete --lib=mylib.ssim --cid=1");
        Console.WriteLine("  --chart --delete --lib=mylib.ssim --cid=1 --force");
    }

    /// <summary>
    /// Seven list subcommands are handled here; --filter also needs --var and --col, and --data
    /// needs --sids.
    /// </summary>
    private void ChartList()
    {
        if (this.HandleSwitchArgument("charts", ChartListCharts, ChartListHelp)) return;
        if (this.HandleSwitchArgument("variables", ChartListVariables, ChartListHelp)) return;
        if (this.HandleSwitchArgument("criteria-x", ChartListCriteriaX, ChartListHelp)) return;
        if (this.HandleSwitchArgument("criteria-y", ChartListCriteriaY, ChartListHelp)) return;
        if (this.HandleSwitchArgument("filter", ChartListFilter, ChartListHelp)) return;
        if (this.HandleSwitchArgument("panels", ChartListPanels, ChartListHelp)) return;
        if (this.HandleSwitchArgument("data", ChartListData, ChartListHelp)) return;

        this.HelpOrAdditionalArg(ChartListHelp);
    }

    private void ChartListCharts()
    {
        Int32 projectId = this.GetDatabaseIdArgument("pid");
        Library library = this.OpenLibrary();

        List<String[]> output = new List<String[]>();
        if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Id", "Name", "IsPublish", "IsReadOnly", "ChartType" });

        Project project = PelbeRexConsole.GetProject(projectId, library);

        VizManager vizManager = new VizManager();
        // Charts come from GetCharts with the project alone; no data store is involved in this
        // listing.
        List<VizManagerChart> items = vizManager.GetCharts(project);

        foreach (VizManagerChart item in items)
        {
            String isPublish = item.IsPublish ? "Yes" : "No";
            String isReadOnly = item.IsReadOnly ? "Yes" : "No";
            // Any chart type other than Line is reported as "Column".
            String chartType = item.ChartType == ChartType.Line ? "Line" : "Column";
            output.Add(new String[] { Convert.ToString(item.Id), item.Name, isPublish, isReadOnly, chartType });
        }

        this.WriteOrPrint(output);
    }

    private void ChartListVariables()
    {
        Int32 projectId = this.GetDatabaseIdArgument("pid");

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();
            Project project = PelbeRexConsole.GetProject(projectId, dataStore.Library);
            List<ChartVariable> variables = vizManager.GetChartVariables(project, dataStore);

            List<String[]> output = new List<String[]>();
            if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Name", "DisplayName", "Datasheet", "Column", "Filters" });

            variables.Sort((i1, i2) => i1.Name.CompareTo(i2.Name));

            foreach (ChartVariable variable in variables)
            {
                // FilterColumns is passed as a single string value and shown as "N/A" when null.
                output.Add(new String[] { variable.Name, variable.DisplayName, variable.DataSheetName, variable.ColumnName, FormatNullableString(variable.FilterColumns) });
            }

            this.WriteOrPrint(output);
        }
    }

    /// <summary>
    /// "Criteria" holds the y-axis selection; "CriteriaXVariable" holds the x-axis one. These names
    /// are used as keys throughout.
    /// </summary>
    private void ChartListCriteriaY()
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");

        VizManager vizManager = new VizManager();
        Library library = this.OpenLibrary();
        // Variable names are loaded through a second data store opened inside
        // GetChartVariableNames, separate from the library opened above.
        Dictionary<String, String> variables = GetChartVariableNames(chartId);

        // Load y-axis criteria

        ChartCriteria criteria = vizManager.GetChartCriteria(chartId, "Criteria", library);

        // Create output table

        List<String[]> output = new List<String[]>();
        if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Variable", "DisaggregateBy", "IncludeDataFor" });

        foreach (String selectedVariableName in criteria.GetSelectedVariables())
        {
            String selectedVariableDisplayName = selectedVariableName;

            // The dictionary's keys are upper-cased, so this lookup finds a display name only when
            // the selected name is stored in upper case; otherwise the stored name is printed as
            // it is.
            if (variables.ContainsKey(selectedVariableName))
            {
                selectedVariableDisplayName = variables[selectedVariableName];
            }

            // Disaggregates and includes are each joined into one cell, or shown as "N/A" when the
            // list is empty.
            String disagg = FormatStringList(criteria.GetSelectedDisaggregates(selectedVariableName));
            String include = FormatStringList(criteria.GetSelectedIncludes(selectedVariableName));
            output.Add(new String[] { selectedVariableDisplayName, disagg, include });
        }

        // Write output table

        this.WriteOrPrint(output);
    }

    /// <summary>
    /// Same as the y-axis listing but reads CriteriaXVariable and has no DisaggregateBy column,
    /// since this loop asks only for includes.
    /// </summary>
    private void ChartListCriteriaX()
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");

        VizManager vizManager = new VizManager();
        Library library = this.OpenLibrary();
        Dictionary<String, String> variables = GetChartVariableNames(chartId);

        // Load x-axis criteria

        ChartCriteria criteria = vizManager.GetChartCriteria(chartId, "CriteriaXVariable", library);

        // Create output table

        List<String[]> output = new List<String[]>();
        if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Variable", "IncludeDataFor" });

        foreach (String selectedVariableName in criteria.GetSelectedVariables())
        {
            String selectedVariableDisplayName = selectedVariableName;

            if (variables.ContainsKey(selectedVariableName))
            {
                selectedVariableDisplayName = variables[selectedVariableName];
            }

            String include = FormatStringList(criteria.GetSelectedIncludes(selectedVariableName));
            output.Add(new String[] { selectedVariableDisplayName, include });
        }

        // Write output table

        this.WriteOrPrint(output);
    }

    /// <summary>
    /// Lists the Id and name pairs allowed for a filter column of a chart variable.
    /// </summary>
    private void ChartListFilter()
    {
        // --var and --col are required; --cid is used only to find the project in which the
        // variable is resolved.
        Int32 chartId = this.GetDatabaseIdArgument("cid");
        String variableName = this.GetRequiredArgument("var");
        String columnName = this.GetRequiredArgument("col");

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();
            Project project = CoreShared.GetChartProject(chartId, dataStore.Library);
            ChartVariable variable = vizManager.GetChartVariable(variableName, project, dataStore);

            List<String[]> output = new List<String[]>();

            // This repeats the check in Validate_ChartFilterColumn with a shorter message that
            // does not name the column.
            if (!variable.IsValidFilterColumn(columnName))
            {
                CoreShared.ThrowArgumentException("The filter column is not valid for the specified variable.");
            }

            // The validation table holds the allowed values for this column in the variable's
            // datasheet.
            ValidationTable filterValidationTable = vizManager.GetChartFilterValidationTable(variable.DataSheetName, columnName, project, dataStore);

            if (!this.IsSwitchArgument("noheaders"))
            {
                output.Add(new String[] { "Id", "Name" });
            }

            // Rows are sorted by the display member so the list comes out by name, not by Id.
            DataView view = new DataView(filterValidationTable.DataSource, null, filterValidationTable.DisplayMember, DataViewRowState.CurrentRows);

            foreach (DataRowView row in view)
            {
                // ValueMember gives the Id cell and DisplayMember the name cell, so a source row
                // with value 3 and display text "North" is output as 3, North.
                String value = Convert.ToString(row.Row[filterValidationTable.ValueMember]);
                String name = Convert.ToString(row.Row[filterValidationTable.DisplayMember]);
                output.Add(new String[] { value, name });
            }

            this.WriteOrPrint(output);
        }
    }

    /// <summary>
    /// Panels are derived from the y-axis criteria only.
    /// </summary>
    private void ChartListPanels()
    {
        // Unlike the map and image panel listing, this reads no --sids and does not replace the
        // project's results.
        Int32 chartId = this.GetDatabaseIdArgument("cid");

        VizManager vizManager = new VizManager();
        Library library = this.OpenLibrary();
        Project project = CoreShared.GetChartProject(chartId, library);

        ChartCriteria criteriaY = vizManager.GetChartCriteria(chartId, "Criteria", library);
        // This GetChartDescriptors call takes no data store, unlike the one in ChartListData.
        ChartDescriptorCollection descriptors = vizManager.GetChartDescriptors(chartId, criteriaY, project);

        List<String[]> output = new List<String[]>();
        if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "PanelId", "Variable", "PrimaryTitle", "SecondaryTitle", "DisaggregateFilter", "IncludeDataFilter" });

        foreach (ChartDescriptor descriptor in descriptors)
        {
            // DisplayName fills the PrimaryTitle column and DisaggregateTitle fills
            // SecondaryTitle, with nulls in the last three cells shown as "N/A".
            output.Add(new String[] { Convert.ToString(descriptor.Id), descriptor.VariableName, descriptor.DisplayName, FormatNullableString(descriptor.DisaggregateTitle), FormatNullableString(descriptor.DisaggregateFilter), FormatNullableString(descriptor.IncludeDataFilter) });
        }

        this.WriteOrPrint(output);
    }

    /// <summary>
    /// Exports the chart's computed data as CSV. --sids is required through GetResultScenarios; the
    /// chart row, layout, both axis criteria, descriptors and transformers are all loaded from the
    /// same open data store before simulation.
    /// </summary>
    private void ChartListData()
    {
        // --file is optional; when it is absent the value is null and WriteChartData writes to
        // standard output.
        Int32 chartId = GetDatabaseIdArgument("cid");
        String file = this.GetArgument("file");

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();

            // Replaces the project's results with the --sids scenarios; project.Results is later
            // passed to the simulator.
            Project project = GetChartProjectWithResults(chartId, dataStore.Library);

            DataRow chartRow = CoreShared.GetChartRow(chartId, dataStore.Library);
            // The layout comes from the CheckExists variant, as it does in the map and image panel
            // listing.
            Layout layout = CoreShared.GetChartVariableLayoutCheckExists(project, dataStore);

            ChartCriteria criteriaY = vizManager.GetChartCriteria(chartId, "Criteria", dataStore.Library);
            ChartCriteria criteriaX = vizManager.GetChartCriteria(chartId, "CriteriaXVariable", dataStore.Library);

            ChartDescriptor descriptorX = vizManager.GetChartXVariableDescriptor(chartId, criteriaX, project, dataStore);
            ChartDescriptorCollection descriptors = vizManager.GetChartDescriptors(chartId, criteriaY, project, dataStore);

            // Transformers come from the y-axis criteria only.
            List<Int32?> transformers = vizManager.GetChartSelectedTransformers(criteriaY, project, dataStore);

            // The simulator receives everything gathered above plus project.Results, and its
            // Output table is what WriteChartData turns into CSV.
            VizManagerChartSimulator simulator = new VizManagerChartSimulator(chartId, chartRow, project, layout, descriptorX, descriptors, transformers, project.Results, dataStore);
            // A non-null x-variable descriptor is what marks the chart as a scatter chart for
            // sorting.
            WriteChartData(simulator, file, descriptorX != null);
        }
    }

    /// <summary>
    /// The five axis subcommands are switches whose values come from --var, --col and --ids, while
    /// name, publish and readonly carry their own values.
    /// </summary>
    private void ChartSet()
    {
        if (this.HandleSwitchArgument("variable-x", ChartSetVariableX, ChartSetHelp)) return;
        if (this.HandleSwitchArgument("include-x", ChartSetIncludeX, ChartSetHelp)) return;
        if (this.HandleSwitchArgument("variable-y", ChartSetVariableY, ChartSetHelp)) return;
        if (this.HandleSwitchArgument("disagg-y", ChartSetDisaggY, ChartSetHelp)) return;
        if (this.HandleSwitchArgument("include-y", ChartSetIncludeY, ChartSetHelp)) return;
        if (this.HandleArgument("name", ChartSetName, ChartSetHelp)) return;
        if (this.HandleArgument("publish", ChartSetPublish, ChartSetHelp)) return;
        if (this.HandleArgument("readonly", ChartSetReadOnly, ChartSetHelp)) return;

        this.HelpOrAdditionalArg(ChartSetHelp);
    }

    /// <summary>
    /// The x-axis holds a single variable: every current selection is cleared before the new one is
    /// selected.
    /// </summary>
    private void ChartSetVariableX()
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");
        String variableName = this.GetRequiredArgument("var");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // Get the variable

                VizManager vizManager = new VizManager();
                // Uses VizManager.GetChartProject here, while several other chart commands call
                // CoreShared.GetChartProject.
                Project project = vizManager.GetChartProject(chartId, dataStore.Library);

                ChartVariable variable = vizManager.GetChartVariable(variableName, project, dataStore);

                // Set the selected criteria

                ChartCriteria criteria = vizManager.GetChartCriteria(chartId, "CriteriaXVariable", dataStore.Library);

                foreach (String item in criteria.GetSelectedVariables())
                {
                    criteria.SelectVariable(item, false);
                }

                // Selects by variable.Name, so the selection is stored under the variable's own
                // spelling rather than the text given in --var.
                criteria.SelectVariable(variable.Name, true);

                // Save the changes

                vizManager.SetChartCriteria(chartId, criteria, "CriteriaXVariable", project);
                dataStore.Library.Save(dataStore);
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Unlike the x-axis, the y-axis adds to the existing selection without clearing it.
    /// </summary>
    private void ChartSetVariableY()
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");
        String variableName = this.GetRequiredArgument("var");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // Get the variable

                VizManager vizManager = new VizManager();
                Project project = vizManager.GetChartProject(chartId, dataStore.Library);

                ChartVariable variable = vizManager.GetChartVariable(variableName, project, dataStore);

                // Set the selected criteria

                ChartCriteria criteria = vizManager.GetChartCriteria(chartId, "Criteria", dataStore.Library);

                criteria.SelectVariable(variable.Name, true);

                // Save the changes

                vizManager.SetChartCriteria(chartId, criteria, "Criteria", project);
                dataStore.Library.Save(dataStore);
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Validation runs after the criteria are loaded but before any change, so an invalid column
    /// throws with nothing modified and Complete never reached.
    /// </summary>
    private void ChartSetDisaggY()
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");
        String variableName = this.GetRequiredArgument("var");
        String column = this.GetRequiredArgument("col");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // Get the variable

                VizManager vizManager = new VizManager();
                Project project = vizManager.GetChartProject(chartId, dataStore.Library);

                ChartVariable variable = vizManager.GetChartVariable(variableName, project, dataStore);

                // Set the selected criteria

                ChartCriteria criteria = vizManager.GetChartCriteria(chartId, "Criteria", dataStore.Library);

                Validate_ChartFilterColumn(variable, column);
                criteria.SelectDisaggregate(variable.Name, column, true);

                // Save the changes

                vizManager.SetChartCriteria(chartId, criteria, "Criteria", project);
                dataStore.Library.Save(dataStore);
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Uses ChartSettingsHelper rather than VizSettingsHelper, keyed by chart Id and project with
    /// no table name.
    /// </summary>
    private void ChartSetName()
    {
        String newName = this.GetRequiredArgument("name");
        Int32 chartId = this.GetDatabaseIdArgument("cid");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                Project project = CoreShared.GetChartProject(chartId, dataStore.Library);

                ChartSettingsHelper helper = new ChartSettingsHelper(chartId, project);
                helper.SetChartString("Name", newName);

                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    private void ChartSetPublish()
    {
        Boolean newValue = GetYesNoArgument("publish");
        Int32 chartId = this.GetDatabaseIdArgument("cid");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                Project project = CoreShared.GetChartProject(chartId, dataStore.Library);

                ChartSettingsHelper helper = new ChartSettingsHelper(chartId, project);
                helper.SetChartBool("IsPublish", newValue);

                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    private void ChartSetReadOnly()
    {
        Boolean newValue = GetYesNoArgument("readonly");
        Int32 chartId = this.GetDatabaseIdArgument("cid");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                Project project = CoreShared.GetChartProject(chartId, dataStore.Library);

                ChartSettingsHelper helper = new ChartSettingsHelper(chartId, project);
                helper.SetChartReadOnly(newValue);

                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Seven clear subcommands map onto the shared helpers: ClearChartVariable,
    /// SetChartIncludeItems with false and ClearChartCriteria, plus the dedicated disaggregate
    /// clear.
    /// </summary>
    private void ChartClear()
    {
        if (this.HandleSwitchArgument("variable-x", ChartClearVariableX, ChartClearHelp)) return;
        if (this.HandleSwitchArgument("include-x", ChartClearIncludeX, ChartClearHelp)) return;
        if (this.HandleSwitchArgument("criteria-x", ChartClearCriteriaX, ChartClearHelp)) return;
        if (this.HandleSwitchArgument("variable-y", ChartClearVariableY, ChartClearHelp)) return;
        if (this.HandleSwitchArgument("disagg-y", ChartClearDisaggY, ChartClearHelp)) return;
        if (this.HandleSwitchArgument("include-y", ChartClearIncludeY, ChartClearHelp)) return;
        if (this.HandleSwitchArgument("criteria-y", ChartClearCriteriaY, ChartClearHelp)) return;

        this.HelpOrAdditionalArg(ChartClearHelp);
    }

    /// <summary>
    /// Mirrors ChartSetDisaggY but passes false as the select flag, so the column is deselected for
    /// the variable.
    /// </summary>
    private void ChartClearDisaggY()
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");
        String variableName = this.GetRequiredArgument("var");
        String column = this.GetRequiredArgument("col");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // Get the variable

                VizManager vizManager = new VizManager();
                Project project = vizManager.GetChartProject(chartId, dataStore.Library);

                ChartVariable variable = vizManager.GetChartVariable(variableName, project, dataStore);

                // Set the selected criteria

                ChartCriteria criteria = vizManager.GetChartCriteria(chartId, "Criteria", dataStore.Library);

                Validate_ChartFilterColumn(variable, column);
                // The variable name is passed as typed, while the set path uses variable.Name.
                criteria.SelectDisaggregate(variableName, column, false);

                // Save the changes

                vizManager.SetChartCriteria(chartId, criteria, "Criteria", project);
                dataStore.Library.Save(dataStore);
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// An empty or missing --var clears every selected variable for the given criteria set;
    /// otherwise only the named one is deselected.
    /// </summary>
    private void ClearChartVariable(String scenario)
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");
        // GetArgument is used rather than GetRequiredArgument, so --var may be left out.
        String variableName = this.GetArgument("var");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                VizManager vizManager = new VizManager();
                Project project = CoreShared.GetChartProject(chartId, dataStore.Library);

                // The scenario parameter picks the criteria set: "Criteria" for the y-axis or
                // "CriteriaXVariable" for the x-axis.
                ChartCriteria criteria = vizManager.GetChartCriteria(chartId, scenario, dataStore.Library);

                if (String.IsNullOrEmpty(variableName))
                {
                    // Deselecting while iterating relies on GetSelectedVariables returning a list
                    // that the deselect call does not modify.
                    foreach (String item in criteria.GetSelectedVariables())
                    {
                        criteria.SelectVariable(item, false);
                    }
                }
                else
                {
                    // A named variable is deselected as typed; the code shown makes no lookup to
                    // confirm that it exists.
                    criteria.SelectVariable(variableName, false);
                }

                // Save the changes

                vizManager.SetChartCriteria(chartId, criteria, scenario, project);
                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Clears every selection in one criteria set and writes it back inside a transaction scope;
    /// the other axis's set is not read or changed.
    /// </summary>
    private void ClearChartCriteria(String scenario)
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                VizManager vizManager = new VizManager();
                Project project = CoreShared.GetChartProject(chartId, dataStore.Library);

                ChartCriteria criteria = vizManager.GetChartCriteria(chartId, scenario, dataStore.Library);
                criteria.Clear();

                vizManager.SetChartCriteria(chartId, criteria, scenario, project);
                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Throws through CoreShared.ThrowArgumentException, naming both the column and the variable,
    /// when the column is not a valid filter; otherwise returns with no effect.
    /// </summary>
    private static void Validate_ChartFilterColumn(ChartVariable variable, String column)
    {
        if (!variable.IsValidFilterColumn(column))
        {
            CoreShared.ThrowArgumentException("The chart filter column '{0}' is not valid for variable '{1}'.", column, variable.Name);
        }
    }

    /// <summary>
    /// Shared by the set and clear include commands; isDisaggregate is the select flag passed to
    /// SelectIncludeDataItem, true to add and false to remove each item.
    /// </summary>
    private void SetChartIncludeItems(String scenario, Boolean isDisaggregate)
    {
        Int32 chartId = this.GetDatabaseIdArgument("cid");
        String variableName = this.GetRequiredArgument("var");
        String column = this.GetRequiredArgument("col");
        // Ids are read before the transaction starts, so a malformed --ids fails without opening
        // the store.
        IEnumerable<Int32> ids = this.GetMultiDatabaseIdArgument("ids");

        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                // Get the variable

                VizManager vizManager = new VizManager();
                Project project = CoreShared.GetChartProject(chartId, dataStore.Library);
                ChartVariable variable = vizManager.GetChartVariable(variableName, project, dataStore);

                // Get the criteria

                ChartCriteria criteria = vizManager.GetChartCriteria(chartId, scenario, dataStore.Library);

                // Get the valid domain for filtering

                Validate_ChartFilterColumn(variable, column);
                // The table is built for the variable's datasheet and column, and the name of its
                // DataSource table is stored with each selected item below.
                ValidationTable table = vizManager.GetChartFilterValidationTable(variable.DataSheetName, column, project, dataStore);

                // Select or deselect the valid items

                foreach (Int32 id in ids)
                {
                    // Any invalid Id throws mid-loop; because Complete is never reached, items
                    // selected earlier in the loop are not committed.
                    if (!table.ContainsDisplayName(id))
                    {
                        CoreShared.ThrowArgumentException("The Id '{0}' is not valid for filter column '{1}'.", id, column);
                    }

                    // The variable name is passed as typed on the command line rather than the
                    // canonical variable.Name.
                    criteria.SelectIncludeDataItem(variableName, column, id, table.DataSource.TableName, isDisaggregate);
                }

                // Save the changes

                vizManager.SetChartCriteria(chartId, criteria, scenario, project);
                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Scatter charts, identified by having an x-variable descriptor, are sorted by XValue so the
    /// points come out in x order; other charts keep the simulator's row order.
    /// </summary>
    private static void WriteChartData(VizManagerChartSimulator simulator, String file, Boolean isScatter)
    {
        String sortExpression = isScatter ? "XValue" : null;
        // A null sort keeps table order; with XValue, rows whose x values are 3, 1, 2 come out as
        // 1, 2, 3.
        DataView view = new DataView(simulator.Output, null, sortExpression, DataViewRowState.CurrentRows);

        // Without --file the CSV goes to standard output; disposing the writer flushes it and also
        // closes the standard output stream.
        if (file == null)
        {
            using (var writer = new StreamWriter(Console.OpenStandardOutput()))
            {
                WriteCsv(writer, view);
            }
        }
        else
        {
            // StreamWriter(file) overwrites an existing file rather than appending.
            using (var writer = new StreamWriter(file))
            {
                WriteCsv(writer, view);
            }
        }
    }

    /// <summary>
    /// Replaces the chart project's result set with the scenarios from --sids, so the simulator
    /// only sees those scenarios. The chart's project is not compared with the scenarios' project
    /// here.
    /// </summary>
    private Project GetChartProjectWithResults(Int32 chartId, Library library)
    {
        Project project = CoreShared.GetChartProject(chartId, library);
        ScenarioResultCollection results = GetResultScenarios(library);

        // Clearing first keeps results from earlier selections out of the collection before the
        // requested ones are added.
        project.Results.Clear();

        foreach (Scenario scenario in results)
        {
            // IsActive was already set in GetResultScenarios and is set again as each scenario
            // joins project.Results.
            scenario.IsActive = true;
            project.Results.Add(scenario);
        }

        return project;
    }

    /// <summary>
    /// Keys are upper-cased invariantly; the first variable wins when names differ only by case.
    /// </summary>
    private Dictionary<String, String> GetChartVariableNames(Int32 chartId)
    {
        Dictionary<String, String> dictionary = new Dictionary<String, String>();

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();
            Project project = vizManager.GetChartProject(chartId, dataStore.Library);

            // The store is opened and disposed inside this method, apart from any library the
            // caller holds.
            foreach (ChartVariable variable in vizManager.GetChartVariables(project, dataStore))
            {
                String upperName = variable.Name.ToUpperInvariant();
                if (!dictionary.ContainsKey(upperName)) dictionary.Add(upperName, variable.Name);
            }
        }

        return dictionary;
    }

    /// <summary>
    /// The include wrappers differ only in criteria key and select flag: x uses CriteriaXVariable
    /// and y uses Criteria, set passes true and clear passes false.
    /// </summary>
    private void ChartSetIncludeX()
    {
        SetChartIncludeItems("CriteriaXVariable", true);
    }

    private void ChartSetIncludeY()
    {
        SetChartIncludeItems("Criteria", true);
    }

    private void ChartClearVariableX()
    {
        ClearChartVariable("CriteriaXVariable");
    }

    private void ChartClearIncludeX()
    {
        SetChartIncludeItems("CriteriaXVariable", false);
    }

    private void ChartClearCriteriaX()
    {
        ClearChartCriteria("CriteriaXVariable");
    }

    private void ChartClearVariableY()
    {
        ClearChartVariable("Criteria");
    }

    private void ChartClearIncludeY()
    {
        SetChartIncludeItems("Criteria", false);
    }

    private void ChartClearCriteriaY()
    {
        ClearChartCriteria("Criteria");
    }

    private static void ChartHelp()
    {
        Console.WriteLine("Performs an operation on a chart");
        Console.WriteLine("usage: --chart [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --create  Creates a chart.");
        Console.WriteLine("  --delete  Deletes a chart.");
        Console.WriteLine("  --list    Lists charts and chart data.");
        Console.WriteLine("  --set     Sets a chart property.");
        Console.WriteLine("  --clear   Clears a chart property.");
        Console.WriteLine("  --help    Prints help for a command.");
    }

    /// <summary>
    /// Lists --sids under the shared arguments, which only --data reads, and --var with --col,
    /// which --filter reads.
    /// </summary>
    private static void ChartListHelp()
    {
        Console.WriteLine("Lists charts and chart data");
        Console.WriteLine("usage: --chart --list [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --chart --list --charts       Lists the charts for a project.");
        Console.WriteLine("  --chart --list --variables    Lists the available variables for a chart.");
        Console.WriteLine("  --chart --list --criteria-x   Lists the selected criteria for the X axis of a chart.");
        Console.WriteLine("  --chart --list --criteria-y   Lists the selected criteria for the Y axis of a chart.");
        Console.WriteLine("  --chart --list --filter       Lists the details for a chart variable filter column.");
        Console.WriteLine("  --chart --list --panels       Lists the panels for a chart.");
        Console.WriteLine("  --chart --list --data         Lists the data for all panels in a chart.");
        Console.WriteLine();
        Console.WriteLine("  --lib=name                    The library file name.");
        Console.WriteLine("  --pid=id                      The project Id.");
        Console.WriteLine("  --cid=id                      The chart Id.");
        Console.WriteLine("  --var=name                    The variable name.");
        Console.WriteLine("  --col=name                    The column name.");
        Console.WriteLine("  --sids=ids                    The result scenario Ids.  [Separate multiple Ids with commas]");
        Console.WriteLine("  --file=name                   The output file name.     [Optional. STDOUT is the default.]");
        Console.WriteLine("  --noheaders                   Omit column headers.");
        Console.WriteLine("  --csv                         Formats output as CSV.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --chart --list --charts --lib=mylib.ssim --pid=1");
        Console.WriteLine("  --chart --list --variables --lib=mylib.ssim --pid=1");
        Console.WriteLine("  --chart --list --criteria-y --lib=mylib.ssim --cid=3");
        Console.WriteLine("  --chart --list --filter --lib=mylib.ssim --cid=3 --var=pkg_var1 --col=col1");
        Console.WriteLine("  --chart --list --panels --lib=mylib.ssim --cid=3");
        Console.WriteLine("  --chart --list --data --lib=mylib.ssim --cid=3 --sids=1,2,3");
    }

    private static void ChartSetHelp()
    {
        Console.WriteLine("Sets a chart property");
        Console.WriteLine("usage: --chart --set [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --chart --set --variable-x   Sets a variable for a chart's x-axis.");
        Console.WriteLine("  --chart --set --include-x    Sets an include-data item for a chart's x-axis.");
        Console.WriteLine("  --chart --set --variable-y   Sets a variable for a chart's y-axis.");
        Console.WriteLine("  --chart --set --disagg-y     Sets a disaggreate column for a chart's y-axis.");
        Console.WriteLine("  --chart --set --include-y    Sets an include-data item for a chart's y-axis.");
        Console.WriteLine("  --chart --set --name         Sets the name of a chart.");
        Console.WriteLine("  --chart --set --publish      Sets the publish status of a chart. Options: yes/no");
        Console.WriteLine("  --chart --set --readonly     Sets the read-only status of a chart. Options: yes/no");
        Console.WriteLine();
        Console.WriteLine("  --lib=name                   The library file name.");
        Console.WriteLine("  --cid=id                     The chart Id.");
        Console.WriteLine("  --var=name                   The variable name.");
        Console.WriteLine("  --col=name                   The column name.");
        Console.WriteLine("  --ids=ids                    The Ids to set.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --chart --set --variable-y --lib=mylib.ssim --cid=3 --var=pkg_chartvar1");
        Console.WriteLine("  --chart --set --disagg-y --lib=mylib.ssim --cid=3 --var=pkg_chartvar1 --col=col1");
        Console.WriteLine("  --chart --set --include-y --lib=mylib.ssim --cid=3 --var=pkg_chartvar1 --col=col1 --ids=1,2,3");
        Console.WriteLine("  --chart --set --lib=mylib.ssim --cid=3 --readonly=yes");
    }

    private static void ChartClearHelp()
    {
        Console.WriteLine("Clears a chart property");
        Console.WriteLine("usage: --chart --clear [arguments]");
        Console.WriteLine();
        Console.WriteLine("  --chart --clear --variable-x  Clears a chart variable for the x-axis.");
        Console.WriteLine("  --chart --clear --include-x   Clears a chart include-data item for the x-axis.");
        Console.WriteLine("  --chart --clear --criteria-x  Clears all chart criteria for the x-axis.");
        Console.WriteLine();
        Console.WriteLine("  --chart --clear --variable-y  Clears a chart variable for the y-axis.");
        Console.WriteLine("  --chart --clear --disagg-y    Clears a chart disaggreate column for the y-axis.");
        Console.WriteLine("  --chart --clear --include-y   Clears a chart include-data item for the y-axis.");
        Console.WriteLine("  --chart --clear --criteria-y  Clears all chart criteria for the y-axis.");
        Console.WriteLine();
        Console.WriteLine("  --lib=name                    The library file name.");
        Console.WriteLine("  --cid=id                      The chart Id.");
        Console.WriteLine("  --var=name                    The variable name.");
        Console.WriteLine("  --col=name                    The column name.");
        Console.WriteLine("  --ids=value                   The Ids to clear.");
        Console.WriteLine();
        Console.WriteLine("Examples:");
        Console.WriteLine();
        Console.WriteLine("  --chart --clear --variable-y --lib=mylib.ssim --cid=3 --var=pkg_chartvar1");
        Console.WriteLine("  --chart --clear --disagg-y --lib=mylib.ssim --cid=3 --var=pkg_chartvar1 --col=col1");
        Console.WriteLine("  --chart --clear --include-y --lib=mylib.ssim --cid=3 --var=pkg_chartvar1 --col=col1 --ids=1,2,3");
        Console.WriteLine("  --chart --clear --criteria-y --lib=mylib.ssim --cid=3");
    }
    #endregion

    #region Map services

    /// <summary>
    /// Lists the selected variables of a map or image criteria set, one per row; isMap selects
    /// which of the two object kinds the Id refers to.
    /// </summary>
    private void ListFileVizCriteria(Int32 objectId, Boolean isMap)
    {
        VizManager vizManager = new VizManager();
        // The criteria come from this opened library, while the name dictionary comes from a
        // separate store opened inside GetFileVizVariableNames.
        Library library = this.OpenLibrary();


        Dictionary<String, String> variables = GetFileVizVariableNames(objectId, isMap);

        // Load criteria

        FileVizCriteria criteria = vizManager.GetFileVizCriteria(objectId, isMap, library);

        List<String[]> output = new List<String[]>();
        // A single-column table with one variable name per row.
        if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Variable" });

        foreach (String selectedVariableName in criteria.GetSelectedVariables())
        {
            String selectedVariableDisplayName = selectedVariableName;

            // Lookup uses the selected name as stored; it only finds a display name when the
            // stored name is already upper case, otherwise the stored name is printed unchanged.
            if (variables.ContainsKey(selectedVariableName))
            {
                selectedVariableDisplayName = variables[selectedVariableName];
            }

            output.Add(new String[] { selectedVariableDisplayName });
        }

        // Write output table

        this.WriteOrPrint(output);
    }

    /// <summary>
    /// Keys are upper-cased with the invariant culture and map to the variable's original name;
    /// when two names differ only by case, the first one returned is kept.
    /// </summary>
    private Dictionary<String, String> GetFileVizVariableNames(Int32 objectId, Boolean isMap)
    {
        Dictionary<String, String> dictionary = new Dictionary<String, String>();

        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();

            Project project = vizManager.GetFileVizProject(objectId, isMap, dataStore.Library);
            List<FileVizVariable> variables = vizManager.GetFileVizVariables(isMap, project, dataStore);

            foreach (FileVizVariable variable in variables)
            {
                String upperName = variable.Name.ToUpperInvariant();
                if (!dictionary.ContainsKey(upperName)) dictionary.Add(upperName, variable.Name);
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Builds one output row per facet, combining the facet's scenario, timestep and grid position
    /// with the file record found for it.
    /// </summary>
    private void ListFileVizPanels(Int32 objectId, Boolean isMap)
    {
        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();

            List<String[]> output = new List<String[]>();

            // The project's result collection is replaced by the scenarios given in --sids before
            // the layout, descriptors, timesteps and iteration are computed, because those lookups
            // read the active result scenarios of the project.
            Project project = GetFileVizProjectWithResults(objectId, isMap, dataStore.Library);
            // The layout lookup depends on isMap, since maps and images each have their own
            // CheckExists helper.
            Layout layout = isMap ? CoreShared.GetMapVariableLayoutCheckExists(project, dataStore) : CoreShared.GetImageVariableLayoutCheckExists(project, dataStore);

            // Descriptors are requested with isMap, like the layout above, so an image reads its
            // own criteria and not those of the map with the same Id.
            FileVizDescriptorCollection descriptors = vizManager.GetFileVizDescriptors(objectId, isMap, project, dataStore);

            // GetTimesteps returns null when the active result scenarios have no timestep range,
            // and that null is passed straight to CreateTimestepList_FileViz.
            List<Int32?> timesteps = CoreShared.CreateTimestepList_FileViz(GetTimesteps(dataStore, project, objectId, isMap, layout, descriptors), descriptors, project);
            // One iteration is chosen for all facets, either from --iter or from the saved value
            // or the minimum.
            Int32? iteration = GetSelectedIteration(dataStore, objectId, isMap, project, layout, descriptors);

            // The facet table name and its foreign key column must agree: maps use core_MapFacet
            // with MapId, images use core_ImageFacet with ImageId.
            String scenario = isMap ? "core_MapFacet" : "core_ImageFacet";
            String column = isMap ? "MapId" : "ImageId";

            FacetCreator creator = new FacetCreator(CoreShared.GetFileVizFacetRecords(objectId, project, scenario, column), project.Results, timesteps, descriptors);
            // Facets are built from the facet records, the result scenarios, the timesteps and the
            // descriptors, and each facet carries the row and column indices printed below.
            List<Facet> facets = creator.CreateFacetList();

            // Records are built from the same iteration, timesteps, descriptors and results as the
            // facets, so the keys formed in the loop can match.
            Dictionary<String, FileVizRecord> records = CoreShared.GetFileVizRecords(objectId, iteration, timesteps, descriptors, project.Results, project.Library, dataStore);

            if (!this.IsSwitchArgument("noheaders")) output.Add(new String[] { "Name", "DisplayName", "Datasheet", "ScenarioId", "Iteration", "Timestep", "Row", "Column", "Status", "FileType", "FileName" });

            foreach (Facet facet in facets)
            {
                FileVizDescriptor descriptor = facet.GetDescriptor();
                Scenario scenarioObject = facet.GetScenario();
                Int32? timeStep = facet.GetTimestep();

                Int32 descriptorIndex = CoreShared.GetFileVizDescriptorIndex(descriptors, descriptor);

                // The key combines scenario Id, descriptor position and timestep, so the same
                // descriptor index must be used here as when the records dictionary was built.
                String key = CoreShared.CreateFileVizKey(scenarioObject.Id, descriptorIndex, timeStep);
                // Every facet is expected to have a matching record under this key; an indexer
                // lookup throws KeyNotFoundException if GetFileVizRecords produced no entry for a
                // scenario, descriptor index and timestep combination.
                FileVizRecord record = records[key];
                // Any result other than OK is turned into its error message text for the Status
                // column.
                String searchResult = record.SearchResult == DataSearchResult.OK ? "OK" : CoreShared.GetFileVizSearchResultErrorMessage(record.SearchResult);

                // The iteration is the same for every row, while the descriptor, scenario,
                // timestep and grid position come from each facet.
                output.Add(new String[] { descriptor.VariableName, descriptor.DisplayName, descriptor.DatasheetName, Convert.ToString(scenarioObject.Id), FormatNullableInt(iteration), FormatNullableInt(timeStep), Convert.ToString(facet.RowIndex), Convert.ToString(facet.ColIndex), searchResult, CoreShared.ExternalFileTypeToString(record.FileType), FormatNullableString(record.FileName) });
            }

            this.WriteOrPrint(output);
        }
    }

    /// <summary>
    /// Runs inside a transaction scope, unlike ClearFileVizCriteria; the selector text decides
    /// between clearing the whole variable and clearing one item.
    /// </summary>
    private void ClearFileVizVariable(Int32 objectId, Boolean isMap, String variableSelector)
    {
        using (PelbeRexTransactionScope transactionScope = Session.CreateTransactionScope())
        {
            using (DataStore dataStore = this.OpenLibraryStore())
            {
                VizManager vizManager = new VizManager();
                Project project = vizManager.GetFileVizProject(objectId, isMap, dataStore.Library);
                FileVizCriteria criteria = vizManager.GetFileVizCriteria(objectId, isMap, dataStore.Library);

                // A hyphen routes the selector to item-level clearing; a plain name deselects the
                // whole variable.
                if (variableSelector.Contains("-"))
                {
                    ClearFileVizItemVariable(variableSelector, criteria);
                }
                else
                {
                    // A plain name is deselected as typed; the code shown makes no check that the
                    // variable exists.
                    criteria.SelectVariable(variableSelector, false);
                }

                // Save the changes

                vizManager.SetFileVizCriteria(objectId, isMap, criteria, project);
                dataStore.Library.Save(dataStore); 
            }

            transactionScope.Complete();
        }
    }

    /// <summary>
    /// Handles hyphenated selectors such as "var-item" by matching them against the criteria's
    /// choice keys and deselecting at most one key.
    /// </summary>
    private static void ClearFileVizItemVariable(String variableSelector, FileVizCriteria criteria)
    {
        // A selector with a hyphen must split into exactly two parts, such as "var-item"; "a-b-c"
        // or "a-" style input with more parts is rejected before any criteria change.
        if (variableSelector.Split(new char[] { '-' }).Length != 2) CoreShared.ThrowArgumentException("The map or image variable name is not valid: {0}", variableSelector);

        // The match is a case-insensitive prefix match against the choices, and the first matching
        // choice wins, so a selector that prefixes several choices clears only the first one in
        // Choices order.
        String itemToSelect = FindCriteriaChoice(criteria, variableSelector);
        // When no choice matches, nothing is changed and no error is raised.
        if (itemToSelect != null)
        {
            // SetKeySelected is given the full choice key that was found, not the selector text.
            criteria.SetKeySelected(itemToSelect, false);
        }
    }

    /// <summary>
    /// Returns null when Choices is empty or nothing starts with the selector. Because the match is
    /// an ordinal, case-insensitive prefix test, selector "VAR-1" matches both "var-1" and
    /// "var-10", and whichever comes first is returned.
    /// </summary>
    private static String FindCriteriaChoice(FileVizCriteria criteria, String variableSelector)
    {
        foreach (String choice in criteria.Choices)
        {
            if (choice.StartsWith(variableSelector, StringComparison.OrdinalIgnoreCase))
            {
                return choice;
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike the other criteria edits, this runs without a transaction scope, so the save is not
    /// wrapped in one.
    /// </summary>
    private void ClearFileVizCriteria(Int32 objectId, Boolean isMap)
    {
        using (DataStore dataStore = this.OpenLibraryStore())
        {
            VizManager vizManager = new VizManager();
            Project project = vizManager.GetFileVizProject(objectId, isMap, dataStore.Library);
            FileVizCriteria criteria = vizManager.GetFileVizCriteria(objectId, isMap, dataStore.Library);

            // Clear removes every selection before the emptied criteria are stored back on the
            // project.
            criteria.Clear();

            // Save the changes

            vizManager.SetFileVizCriteria(objectId, isMap, criteria, project);
            dataStore.Library.Save(dataStore);
        }
    }

    /// <summary>
    /// The result is null only when no --iter is given and GetIteration finds no minimum; an
    /// explicit --iter either throws or yields a value.
    /// </summary>
    private Int32? GetSelectedIteration(DataStore dataStore, Int32 objectId, Boolean isMap, Project project, Layout layout, FileVizDescriptorCollection descriptors)
    {
        Int32? iteration;

        // An explicit --iter is accepted only when the active results have an iteration range at
        // all; it is not checked against the minimum or maximum, so any positive database Id value
        // passes.
        if (this.GetArgument("iter") != null)
        {
            if (GetMinIteration(dataStore, project, layout, descriptors) == null)
            {
                CoreShared.ThrowArgumentException("The specified map or image does not support iterations.");
            }

            // GetDatabaseIdArgument is used to parse the iteration, so the value follows the same
            // parsing rules as an Id argument.
            iteration = this.GetDatabaseIdArgument("iter");
        }
        else
        {
            iteration = GetIteration(dataStore, project, objectId, isMap, layout, descriptors);
        }

        return iteration;
    }

    /// <summary>
    /// Both bounds are read over the project's active result scenarios, which the panel listing set
    /// from --sids, with the two null arguments passed as given.
    /// </summary>
    private static Int32? GetMinIteration(DataStore dataStore, Project project, Layout layout, FileVizDescriptorCollection descriptors)
    {
        return CoreShared.GetMinIteration(CoreShared.GetActiveResultScenarios(project), layout, descriptors, null, null, dataStore);
    }

    private static Int32? GetMaxIteration(DataStore dataStore, Project project, Layout layout, FileVizDescriptorCollection descriptors)
    {
        return CoreShared.GetMaxIteration(CoreShared.GetActiveResultScenarios(project), layout, descriptors, null, null, dataStore);
    }

    /// <summary>
    /// Prefers the iteration saved with the map or image when it lies within [min, max] inclusive,
    /// otherwise falls back to the minimum. For example, with min 1, max 10 and a saved value of
    /// 12, the result is 1; with a saved value of 5 it is 5. Returns null only when no minimum
    /// exists.
    /// </summary>
    private static Int32? GetIteration(DataStore dataStore, Project project, Int32 objectId, Boolean isMap, Layout layout, FileVizDescriptorCollection descriptors)
    {
        Int32? minIteration = GetMinIteration(dataStore, project, layout, descriptors);
        Int32? maxIteration = GetMaxIteration(dataStore, project, layout, descriptors);

        // The saved iteration is only considered when both bounds are known; if only the minimum
        // exists, the minimum is returned below.
        if (minIteration.HasValue && maxIteration.HasValue)
        {
            // The table name follows isMap: core_Map for maps and core_Image for images.
            VizSettingsHelper helper = new VizSettingsHelper(isMap ? "core_Map" : "core_Image", objectId, project);
            Int32? userIteration = helper.GetIteration();

            if (userIteration.HasValue && userIteration.Value >= minIteration.Value && userIteration.Value <= maxIteration.Value)
            {
                return userIteration.Value;
            }
        }

        if (minIteration.HasValue)
        {
            return minIteration.Value;
        }

        return null;
    }

    /// <summary>
    /// Returns null, not an empty list, when either timestep bound is missing, so callers can tell
    /// "no timesteps in the results" from "none selected".
    /// </summary>
    private static List<Int32> GetTimesteps(DataStore dataStore, Project project, Int32 imageId, Boolean isMap, Layout layout, FileVizDescriptorCollection descriptors)
    {
        List<Int32> timesteps = new List<Int32>();

        VizSettingsHelper helper = new VizSettingsHelper(isMap ? "core_Map" : "core_Image", imageId, project);
        // The saved selection is read before the bounds are checked, and it is ignored when either
        // bound is missing.
        String timestepSelection = helper.GetTimesteps();

        Int32? minTimestep = GetMinTimestep(dataStore, project, layout, descriptors);
        Int32? maxTimestep = GetMaxTimestep(dataStore, project, layout, descriptors);

        // The minimum timestep is only used as a presence check; the list itself is built from the
        // selection string and the maximum.
        if (!minTimestep.HasValue || !maxTimestep.HasValue)
        {
            return null;
        }
        else if (timestepSelection == null)
        {
            // A null selection is passed through explicitly so the helper builds its default list
            // up to the maximum timestep.
            CoreShared.GetTimestepsListAsInteger_ColChart(null, maxTimestep.Value, timesteps);
        }
        else
        {
            // The helper fills the timesteps list in place, and the method returns that same list.
            CoreShared.GetTimestepsListAsInteger_ColChart(timestepSelection, maxTimestep.Value, timesteps);
        }

        return timesteps;
    }

    private static Int32? GetMinTimestep(DataStore dataStore, Project project, Layout layout, FileVizDescriptorCollection descriptors)
    {
        return CoreShared.GetMinTimestepAsInteger(CoreShared.GetActiveResultScenarios(project), layout, descriptors, null, dataStore);
    }

    private static Int32? GetMaxTimestep(DataStore dataStore, Project project, Layout layout, FileVizDescriptorCollection descriptors)
    {
        return CoreShared.GetMaxTimestepAsInteger(CoreShared.GetActiveResultScenarios(project), layout, descriptors, null, dataStore);
    }

    /// <summary>
    /// Same as GetChartProjectWithResults but for maps and images, picking the settings table from
    /// isMap.
    /// </summary>
    private Project GetFileVizProjectWithResults(Int32 objectId, Boolean isMap, Library library)
    {
        String scenarioType = isMap ? "core_Map" : "core_Image";
        Project project = CoreShared.GetFileVizProject(objectId, library, scenarioType);
        ScenarioResultCollection results = GetResultScenarios(library);

        // Earlier results are discarded, so only the --sids scenarios remain in project.Results
        // afterward.
        project.Results.Clear();

        foreach (Scenario scenario in results)
        {
            scenario.IsActive = true;
            project.Results.Add(scenario);
        }

        return project;
    }

    #endregion

    #region Helper Services

    // The commands are dispatched from the constructor; nothing calls these two.
    public override void RunAction()
    {
    }

    public override void ParseDefinitions()
    {
    }

    /// <summary>
    /// Comparison is exact and case-sensitive. The initial false is only returned after the throw
    /// on bad input, which is assumed not to return.
    /// </summary>
    private Boolean GetYesNoArgument(String name)
    {
        // The argument is required, so the switch must carry a value, as in --publish=yes.
        String value = this.GetRequiredArgument(name);
        Boolean answer = false;

        if (value == "no")
        {
            answer = false;
        }
        else if (value == "yes")
        {
            answer = true;
        }
        else
        {
            CoreShared.ThrowArgumentException("The --{0} argument in not in the correct format.", name);
        }

        return answer;
    }

    #endregion
}
