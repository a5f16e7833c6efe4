/*
 * Gives every command a name in code, as one string constant per command whose value is an
 * identifier starting with ssim_, so callers use a named constant instead of repeating literal
 * text. The constants fall into groups: menus and account buttons, library file actions, creating
 * projects, scenarios and folders, editing with import and export, running and handling results,
 * window layout, help, then recent libraries, packages, monitors, read-only marking, dependencies,
 * settings and sign-out. Because each member is const, its value is copied into the calling code
 * when that code is compiled. Because the class is internal, every caller is in this assembly, so
 * rebuilding the assembly picks up any changed value everywhere.
 */
namespace PelbeRex.Core.Forms
{
    internal static class PelbeRexCommands
    {
        /// <summary>
        /// The menu identifiers and the sign-in and profile button identifiers come first; their
        /// names end in _MENU or _BUTTON, but their values follow the same ssim_ pattern as every
        /// other command.
        /// </summary>
        public const string COMMAND_FILE_MENU = "ssim_file_menu";
        public const string COMMAND_EDIT_MENU = "ssim_edit_menu";
        public const string COMMAND_VIEW_MENU = "ssim_view_menu";
        public const string COMMAND_PROJECT_MENU = "ssim_project_menu";
        public const string COMMAND_SCENARIO_MENU = "ssim_scenario_menu";
        public const string COMMAND_WINDOW_MENU = "ssim_window_menu";
        public const string COMMAND_HELP_MENU = "ssim_help_menu";
        public const string COMMAND_SIGNIN_BUTTON = "ssim_sign_in_button";
        public const string COMMAND_PROFILE_BUTTON = "ssim_profile_button";

        /// <summary>
        /// The library group covers the whole life of a library file, from creating one or opening
        /// one through backup, restore and compaction to closing it and leaving the program.
        /// </summary>
        public const string COMMAND_NEW_LIBRARY = "ssim_new_library";
        public const string COMMAND_NEW_LIBRARY_FROM_TEMPLATE = "ssim_new_library_template";
        public const string COMMAND_OPEN_LIBRARY = "ssim_open_library";
        public const string COMMAND_EDIT_LIBRARY = "ssim_edit_library";
        public const string COMMAND_PUBLISH_LIBRARY = "ssim_publish_library";
        public const string COMMAND_COMPACT_LIBRARY = "ssim_compact_library";
        public const string COMMAND_BACKUP_LIBRARY = "ssim_backup_library";
        public const string COMMAND_RESTORE_LIBRARY = "ssim_restore_library";
        public const string COMMAND_REFRESH_LIBRARY = "ssim_refresh_library";
        public const string COMMAND_CLOSE_LIBRARY = "ssim_close_library";
        public const string COMMAND_SAVE_AS = "ssim_save_as";
        /// <summary>
        /// The value is ssim_save_all rather than ssim_save, so any code that compares against the
        /// string itself must use that exact text.
        /// </summary>
        public const string COMMAND_SAVE = "ssim_save_all";
        public const string COMMAND_EXIT = "ssim_exit";

        public const string COMMAND_NEW_PROJECT = "ssim_new_project";
        public const string COMMAND_EDIT_PROJECT = "ssim_edit_project";
        public const string COMMAND_NEW_SCENARIO = "ssim_new_scenario";
        public const string COMMAND_EDIT_SCENARIO = "ssim_edit_scenario";
        public const string COMMAND_NEW_FOLDER = "ssim_new_folder";

        /// <summary>
        /// Remove, delete and delete-all each have their own value here, so code that dispatches on
        /// these strings treats them as separate commands.
        /// </summary>
        public const string COMMAND_CUT = "ssim_cut";
        public const string COMMAND_COPY = "ssim_copy";
        public const string COMMAND_PASTE = "ssim_paste";
        public const string COMMAND_PASTE_SPECIAL = "ssim_paste_special";
        public const string COMMAND_DELETE = "ssim_delete";
        public const string COMMAND_DELETE_ALL = "ssim_delete_all";
        public const string COMMAND_RENAME = "ssim_rename";
        public const string COMMAND_FIND = "ssim_find";
        public const string COMMAND_IMPORT = "ssim_import";
        public const string COMMAND_EXPORT = "ssim_export";
        public const string COMMAND_EXPORT_ALL = "ssim_export_all";
        public const string COMMAND_SELECT_ALL = "ssim_select_all";
        public const string COMMAND_LOCALIZE_EXT_REF = "ssim_localize_ext_ref";
        public const string COMMAND_EXTERNALIZE_EXT_REF = "ssim_externalize_ext_ref";
        public const string COMMAND_REMOVE = "ssim_remove";

        public const string COMMAND_GOTO = "ssim_goto";
        public const string COMMAND_RUN = "ssim_run";
        public const string COMMAND_SNAPSHOT = "ssim_snapshot";
        public const string COMMAND_CANCEL_RUN = "ssim_cancel_run";
        public const string COMMAND_RUN_LOG = "ssim_run_log";
        /// <summary>
        /// The results commands come in add, remove and delete forms plus select-all and
        /// deselect-all, and each one has a value of its own.
        /// </summary>
        public const string COMMAND_ADD_TO_RESULTS = "ssim_add_to_results";
        public const string COMMAND_DELETE_RESULTS = "ssim_delete_results";
        public const string COMMAND_REMOVE_FROM_RESULTS = "ssim_remove_from_results";
        public const string COMMAND_SELECT_ALL_RESULTS = "ssim_select_all_results";
        public const string COMMAND_DESELECT_ALL_RESULTS = "ssim_deselect_all_results";
        public const string COMMAND_REMOVE_ALL_RESULTS = "ssim_remove_all_results";

        public const string COMMAND_CLOSE_WINDOW = "ssim_close_window";
        public const string COMMAND_CLOSE_ALL_WINDOWS = "ssim_close_all_windows";
        public const string COMMAND_ARRANGE_WINDOWS = "ssim_arrange_windows";
        public const string COMMAND_ATTACH_WINDOW = "ssim_attach_window";
        public const string COMMAND_DETACH_WINDOW = "ssim_detach_window";

        public const string COMMAND_HELP_VIEW = "ssim_help_view";
        public const string COMMAND_HELP_ABOUT = "ssim_help_about";
        /// <summary>
        /// Added for recent libraries.
        /// </summary>
        public const string COMMAND_RECENT_LIBRARIES = "ssim_recent_libraries";
        /// <summary>
        /// Added for packges.
        /// </summary>
        public const string COMMAND_MANAGE_PACKAGES = "ssim_manage_packages";
        /// <summary>
        /// Added for task monitor.
        /// </summary>
        public const string COMMAND_SHOW_TASK_MONITOR = "ssim_show_task_monitor";
        /// <summary>
        /// Added for session explorer.
        /// </summary>
        public const string COMMAND_SHOW_SESSION_EXPLORER = "ssim_show_session_explorer";
        /// <summary>
        /// Added for mark as read-only.
        /// </summary>
        public const string COMMAND_SETREADONLY = "ssim_setreadonly";

        /// <summary>
        /// This value has no underscore between merge and dependencies, unlike the multiword values
        /// above it.
        /// </summary>
        public const string COMMAND_MERGE_DEPENDENCIES = "ssim_mergedependencies";
        /// <summary>
        /// The value ends in _configure, a word that the constant name does not show.
        /// </summary>
        public const string COMMAND_SETTINGS = "ssim_settings_configure";
        /// <summary>
        /// Viewing the profile uses a value distinct from ssim_profile_button, so the two buttons
        /// can be told apart.
        /// </summary>
        public const string COMMAND_VIEW_PROFILE_BUTTON = "ssim_view_profile_button";
        public const string COMMAND_SIGNOUT_BUTTON = "ssim_sign_out_button";
    }
}
