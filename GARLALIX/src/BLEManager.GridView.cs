/*
 * Builds a Telerik RadGridView whose rows are TTEvent items, and rewrites temperature cells when
 * that grid is exported. The set of columns depends on the Schema value and on two global flags,
 * TempCloudRegistered and SftpVerifiedQuesAns. CreateGridView first adds every column in display
 * order, then looks the expression columns up by UniqueName to attach their value expressions, so
 * each such column must already exist when its expression is assigned. The grid's Tag keeps the
 * schema name, which the export handler compares with Schema.Product to choose units and decimals.
 * The handler takes admin or user view settings from the Repository singleton, depending on the
 * grid's Name.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Data;
using BRADEVAN;
using System.Diagnostics;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;
using System.Windows.Media;
using System.Windows.Forms;
using System.Drawing;

namespace GARLALIX
{
    public partial class BLEManager
    {
        #region Methods

        /// <summary>
        /// This method is to create the grid and add columns the grid. 
        /// </summary>
        /// <returns>Grid object</returns>
        public static RadGridView CreateGridView(Schema schemaType)
        {
            // Create grid object
            RadGridView gridView = new RadGridView { Tag = schemaType.ToString() };

            // ExportingExcel events
            gridView.ElementExporting += GridView_ElementExporting;

            // Telerik grid properties
            gridView.AutoGenerateColumns = false;

            // Enter the event ID.

            if (schemaType == Schema.Single)
            {
                // Single-schema IDs use a custom numeric format in which the quoted dots are
                // literal characters placed between the groups of digit placeholders.
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("EventNum") { Mode = BindingMode.OneTime, StringFormat = "######'.'#######'.'####'.'##" },
                    UniqueName = "EventNum",
                    Header = "ID"
                });
            }
            else
            {
                // Every other schema shows the raw event number with no grouping.
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("EventNum") { Mode = BindingMode.OneTime },
                    UniqueName = "EventNum",
                    Header = "ID"
                });
            }
            // Event number 
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("EventNum") { Mode = BindingMode.OneTime, Converter = new EventToGroupNumConverter() },
                UniqueName = "GroupNum",
                Header = "Event #"
            });

            // Sequence number 
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("EventNum") { Mode = BindingMode.OneTime, Converter = new EventToSeqNumConverter() },
                UniqueName = "SeqNum",
                Header = "Seq #"
            });

            // Unit serial number
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("UnitSerial") { Mode = BindingMode.OneTime },
                UniqueName = "UnitSerial",
                Header = "Unit S/N"
            });

            // Unit Name
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("UnitName") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                UniqueName = "UnitName",
                Header = "Unit Name"
            });

            // Use for Name/ID
            var user = new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("User") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                UniqueName = "User",

            };
            // The header is read from the global login-screen title once, when the grid is built.
            user.Header = Repository.Instance.GlobalSettings.LogInScreenTitle;

            gridView.Columns.Add(user);

            // Program Group
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("ProgramGroup") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                UniqueName = "ProgramGroup",
                Header = "Program Group"
            });
            //Program
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("Program") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                UniqueName = "Program",
                Header = "Program"
            });
            // Process group
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("Equipment") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                UniqueName = "Equipment",
                Header = "Process Group"
            });

            // Question appears for every schema except Product, and for Product only when either
            // global flag is set. Answer and VerifiedBy use the same test, so these three columns
            // appear or disappear together.
            if (schemaType != Schema.Product || Repository.Instance.GlobalSettings.TempCloudRegistered || Repository.Instance.GlobalSettings.SftpVerifiedQuesAns)
            {
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("Question") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                    UniqueName = "Question",
                    Header = "Question"
                });
            }

            // Item
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("Item") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                UniqueName = "Item",
                Header = "Item/Question",
            });

            // Event date
            if (schemaType == Schema.Single)
            {
                // Single uses the Admin date and time converters and the other schemas use the
                // Static ones. The date binds EventDateTime.Date and the time binds the whole
                // EventDateTime.
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("EventDateTime.Date") { Mode = BindingMode.OneTime, Converter = new AdminDateConverter() },
                    UniqueName = "Date",
                    Header = "Date"
                });
            }
            else
            {
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("EventDateTime.Date") { Mode = BindingMode.OneTime, Converter = new StaticDateConverter() },
                    UniqueName = "Date",
                    Header = "Date"
                });
            }

            // Event time
            if (schemaType == Schema.Single)
            {
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("EventDateTime") { Mode = BindingMode.OneTime, Converter = new AdminTimeConverter() },
                    UniqueName = "Time",
                    Header = "Time"
                });
            }
            else
            {
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("EventDateTime") { Mode = BindingMode.OneTime, Converter = new StaticTimeConverter() },
                    UniqueName = "Time",
                    Header = "Time"
                });
            }

            // Answer
            if (schemaType != Schema.Product || Repository.Instance.GlobalSettings.TempCloudRegistered || Repository.Instance.GlobalSettings.SftpVerifiedQuesAns)
            {
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("Answer") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                    UniqueName = "Answer",
                    Header = "Answer"
                });
            }

            // Outcome
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("Outcome") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                UniqueName = "Outcome",
                Header = "Outcome"
            });

            // Temp
            gridView.Columns.Add(new GridViewExpressionColumn { UniqueName = "Temp", Header = "Temp (°_)" });

            // Temp difference
            gridView.Columns.Add(new GridViewExpressionColumn { UniqueName = "TempDiff", Header = "Temp Difference" });

            // Zone limits
            gridView.Columns.Add(new GridViewExpressionColumn { UniqueName = "ZoneLimits", Header = "Target (°_)" });

            // Safe zone
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("SafeZone") { Mode = BindingMode.OneTime, TargetNullValue = "-" },
                UniqueName = "SafeZone",
                Header = "Zone Name"
            });

            // Comments
            gridView.Columns.Add(new GridViewDataColumn()
            {
                DataMemberBinding = new System.Windows.Data.Binding("Comments") { Mode = BindingMode.OneTime },
                UniqueName = "Comments",
                Header = "Comments"
            });

            // Verified By
            if (schemaType != Schema.Product || Repository.Instance.GlobalSettings.TempCloudRegistered || Repository.Instance.GlobalSettings.SftpVerifiedQuesAns)
            {
                gridView.Columns.Add(new GridViewDataColumn()
                {
                    DataMemberBinding = new System.Windows.Data.Binding("VerifiedBy") { Mode = BindingMode.OneTime },
                    UniqueName = "VerifiedBy",
                    Header = "Verified By",
                });
            }

            // Outcome Code is added only for schemas other than Single, and only when either
            // global flag is set.
            if (schemaType != Schema.Single)
            {
                if (Repository.Instance.GlobalSettings.TempCloudRegistered || Repository.Instance.GlobalSettings.SftpVerifiedQuesAns)
                {
                    gridView.Columns.Add(new GridViewDataColumn()
                    {
                        DataMemberBinding = new System.Windows.Data.Binding("OutcomeCode") { Mode = BindingMode.OneTime },
                        UniqueName = "OutcomeCode",
                        Header = "Outcome Code"
                    });
                }
            }

            // Color Code, Target Min and Target Max need a schema other than Single and
            // TempCloudRegistered. SftpVerifiedQuesAns alone is not enough.
            if (schemaType != Schema.Single)
            {
                if (Repository.Instance.GlobalSettings.TempCloudRegistered)
                {
                    gridView.Columns.Add(new GridViewDataColumn()
                    {
                        DataMemberBinding = new System.Windows.Data.Binding("ColorCode") { Mode = BindingMode.OneTime },
                        UniqueName = "ColorCode",
                        Header = "Color Code"
                    });

                    // TempMin and TempMax are expression columns with no expression yet. The later
                    // block that fills them looks them up by UniqueName, so its condition has to
                    // match this one.
                    gridView.Columns.Add(new GridViewExpressionColumn { UniqueName = "TempMin", Header = "Target Min" });

                    gridView.Columns.Add(new GridViewExpressionColumn { UniqueName = "TempMax", Header = "Target Max" });
                }
            }

            (gridView.Columns["ZoneLimits"] as GridViewExpressionColumn).Expression = (Expression<Func<TTEvent, string>>)(ttEvent => BuildZoneLimitsValue(ttEvent, Repository.Instance.AdminSettings, schemaType));
            // The ZoneLimits expression captures schemaType and reads AdminSettings each time it
            // is evaluated. Product headers are fixed to Celsius, while other schemas replace '_'
            // in "Target (°_)" with the admin unit character, giving "Target (°F)" for 'F'.
            gridView.Columns["ZoneLimits"].Header = schemaType == Schema.Product ? "Target (°C)" : BuildHeaderWithUnits((gridView.Columns["ZoneLimits"].Header).ToString(), Repository.Instance.AdminSettings);

            (gridView.Columns["Temp"] as GridViewExpressionColumn).Expression = (Expression<Func<TTEvent, string>>)(ttEvent => BuildTempValue(ttEvent, Repository.Instance.AdminSettings, schemaType));
            // Temp follows the same pattern: its header is fixed to Celsius for Product and
            // otherwise takes the unit from the admin settings. TempDiff's header has no
            // placeholder, so it is left as is.
            gridView.Columns["Temp"].Header = schemaType == Schema.Product ? "Temp (°C)" : BuildHeaderWithUnits((gridView.Columns["Temp"].Header).ToString(), Repository.Instance.AdminSettings);


            (gridView.Columns["TempDiff"] as GridViewExpressionColumn).Expression = (Expression<Func<TTEvent, string>>)(ttEvent => BuildTempDiffValue(ttEvent, Repository.Instance.AdminSettings, schemaType));

            // This repeats the creation condition for TempMin and TempMax, so Columns["TempMin"]
            // and Columns["TempMax"] find columns here.
            if (schemaType != Schema.Single)
            {
                if (Repository.Instance.GlobalSettings.TempCloudRegistered)
                {
                    (gridView.Columns["TempMin"] as GridViewExpressionColumn).Expression = (Expression<Func<TTEvent, string>>)(ttEvent => BuildSingleTargetLimitValue(ttEvent, "TempMin"));
                    (gridView.Columns["TempMax"] as GridViewExpressionColumn).Expression = (Expression<Func<TTEvent, string>>)(ttEvent => BuildSingleTargetLimitValue(ttEvent, "TempMax"));
                }
            }

            // The caller gets a grid whose column set is final. ElementExporting is already
            // attached, so any export of this grid runs the handler below.
            return gridView;
        }
        /// <summary>
        /// Runs for each exported element, but changes only cells of the Temp column. It turns the
        /// stored short deviation into an absolute temperature in the units and precision that
        /// match the grid.
        /// </summary>
        private static void GridView_ElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            // Chosen by the grid's Name, which CreateGridView never sets, so the caller's naming
            // decides between admin and user settings.
            ViewSettings adminViewSettings;

            // The handler is attached only in CreateGridView, so the sender is the grid built
            // there.
            RadGridView gridView = sender as RadGridView;
            // Get the user accociated to this GridView and from this the settings from repository.


            if (gridView.Name == "AdminGridView")
            {
                // A grid named "AdminGridView" uses the admin view settings.
                adminViewSettings = Repository.Instance.AdminSettings;
            }
            else
            {
                // Any other name, including an unset one, falls back to the user view settings.
                adminViewSettings = Repository.Instance.UserSettings;
            }

            // Temp.
            if (e.Element == ExportElement.Cell)
            {
                // The Temp column's cell value is the raw stored deviation, not the text shown in
                // the grid, so it is rebuilt here.
                if (e.Context is GridViewDataColumn && ((GridViewDataColumn)e.Context).UniqueName == "Temp")
                {
                    // Stays "-" when no resolution case below matches.
                    string temp = "-";
                    // A value that is not a boxed short gives null, and the cell is then exported
                    // unchanged.
                    short? tempDeviation = e.Value as short?;
                    if (tempDeviation != null)
                    {
                        // The stored value is hundredths of a degree offset from 100 in Celsius.
                        // For example, -2550 gives -25.5 + 100 = 74.5.
                        double tempToConvert = Convert.ToDouble(tempDeviation) / 100 + 100;

                        // Product grids are identified by the schema name kept in Tag and are
                        // always exported in Celsius. Other grids use the chosen settings.
                        char tempUnits = (gridView.Tag.ToString() == Schema.Product.ToString() ? 'C' : adminViewSettings.TempUnits);

                        // Product grids always get two decimals. Other grids use the resolution
                        // from the chosen settings.
                        byte tempRes = (gridView.Tag.ToString() == Schema.Product.ToString() ? (byte)2 : adminViewSettings.TempRes);

                        // Only 'F' converts. Any other unit character leaves the value in Celsius.
                        if (tempUnits == 'F')
                        {
                            // Continuing the example, 74.5 * 1.8 + 32 = 166.1.
                            tempToConvert = ((tempToConvert * 1.8) + 32);
                        }

                        // Only resolutions 0, 1 and 2 format the value. Any other value leaves
                        // temp as "-".
                        switch (tempRes)
                        {
                            // Zero decimals: 166.1 becomes "166".
                            case 0:
                                temp = tempToConvert.ToString("F0");
                                break;
                            // One decimal: 166.1 becomes "166.1".
                            case 1:
                                temp = tempToConvert.ToString("F1");
                                break;
                            // Two decimals: 166.1 becomes "166.10".
                            case 2:
                                temp = tempToConvert.ToString("F2");
                                break;
                        }

                        // Exporting a float lets spreadsheets treat the cell as a number. ToString
                        // and float.Parse both use the current culture, so the decimal separator
                        // round-trips.
                        try
                        {
                            // "166.10" becomes 166.1f. The trailing zero of the chosen resolution
                            // is lost, because a float carries no format.
                            e.Value = float.Parse(temp);
                        }
                        catch (Exception)
                        {
                            // When parsing fails, as it does for the "-" left by an unmatched
                            // resolution, the text itself is exported.
                            e.Value = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces '_' with the current temp units symbol.
        /// </summary>
        public static string BuildHeaderWithUnits(string header, ViewSettings settings)
        {
            // Every '_' is replaced, so "Temp (°_)" with 'C' becomes "Temp (°C)". A header without
            // '_' is returned unchanged.
            return header.Replace('_', settings.TempUnits);
        }
        #endregion
    }
}
