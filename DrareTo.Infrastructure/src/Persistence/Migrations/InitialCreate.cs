/*
 * Builds the first EF Core schema for a SQLite database: seven tables, one seeded row and fourteen
 * indexes. The column types used here are SQLite's storage classes: TEXT, INTEGER, REAL and BLOB.
 * The provider maps CLR types onto them, so decimal, DateOnly and DateTimeOffset values become
 * text, bool becomes 0/1, and byte arrays become BLOB. Tables are created with each principal
 * table ahead of its dependents, so benchmarks follow training_sessions and power_curve_points
 * follow benchmarks. The fit_sync_states row is inserted after the tables exist, and the indexes
 * come last, once every table they target has been created. Only three relationships are declared
 * as foreign keys; the other id columns are just strings with indexes.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DrareTo.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DrareToDbContext))]
    [Migration("20260621203932_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each bike setup belongs to a bike through bike_id, but no foreign key is declared,
            // so the database does not check that the bike exists. The three decimal columns are
            // stored as TEXT by the SQLite provider, so SQL comparisons on them are string
            // comparisons, not numeric ones. SQLite does not enforce the maxLength values used
            // throughout this migration; they only shape EF's model.
            migrationBuilder.CreateTable(
                name: "bike_setups",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false),
                    bike_id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false),
                    name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    implement_width_m = table.Column<decimal>(type: "TEXT", nullable: true),
                    tire_width_mm = table.Column<decimal>(type: "TEXT", nullable: true),
                    rolling_resistance = table.Column<decimal>(type: "TEXT", nullable: true),
                    notes = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    is_active = table.Column<bool>(type: "INTEGER", nullable: false),
                    row_version = table.Column<long>(type: "INTEGER", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key is the 36-character string id, not a database-generated integer, so
                    // every insert must supply it.
                    table.PrimaryKey("PK_bike_setups", x => x.id);
                });

            // Holds cumulative counters and the last error for a sync process. It is set up to
            // hold one row, which is seeded further down. total_processed and total_failed are
            // non-null integers, so readers can add to them without checking for null.
            migrationBuilder.CreateTable(
                name: "fit_sync_states",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", maxLength: 1, nullable: false),
                    last_scan_utc = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    last_discovered_utc = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    total_processed = table.Column<int>(type: "INTEGER", nullable: false),
                    total_failed = table.Column<int>(type: "INTEGER", nullable: false),
                    last_error = table.Column<string>(type: "TEXT", nullable: true),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The one-character length limit on id is not enforced by SQLite; the seeded
                    // key value below is longer.
                    table.PrimaryKey("PK_fit_sync_states", x => x.id);
                });

            // Tracks one import job per row. It stores the request parameters (provider, scope,
            // mode, optional date range and a JSON list of source ids), then state and progress,
            // per-outcome counters, and lease, heartbeat and cancel timestamps. state has no
            // length limit, and progress is a decimal stored as TEXT. All five counters are
            // non-null, so a new row must set each of them, typically to zero.
            migrationBuilder.CreateTable(
                name: "historical_imports",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false),
                    request_id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    source_provider = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    scope = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    mode = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    oldest_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    newest_date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    source_ids_json = table.Column<string>(type: "TEXT", nullable: true),
                    state = table.Column<string>(type: "TEXT", nullable: false),
                    progress = table.Column<decimal>(type: "TEXT", nullable: false),
                    total_found = table.Column<int>(type: "INTEGER", nullable: false),
                    imported_count = table.Column<int>(type: "INTEGER", nullable: false),
                    skipped_duplicate_count = table.Column<int>(type: "INTEGER", nullable: false),
                    failed_count = table.Column<int>(type: "INTEGER", nullable: false),
                    attempt_count = table.Column<int>(type: "INTEGER", nullable: false),
                    lease_expires_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    last_heartbeat_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    started_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    completed_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    cancel_requested_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    correlation_id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    error_message = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    requested_by = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    client_instance_id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Lookups by request_id depend on the unique index created further down, not
                    // on this key.
                    table.PrimaryKey("PK_historical_imports", x => x.id);
                });

            // The key is a string of at most 32 characters, shorter than the 36-character ids used
            // by the other tables. oauth_client_secret, refresh_token and api_key are raw byte
            // arrays in BLOB columns, so whatever encoding the application gives them is stored as
            // is. consecutive_error_count and is_valid are non-null and must be set on every
            // insert.
            migrationBuilder.CreateTable(
                name: "provider_connections",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    oauth_client_id = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    oauth_client_secret = table.Column<byte[]>(type: "BLOB", nullable: true),
                    refresh_token = table.Column<byte[]>(type: "BLOB", nullable: true),
                    athlete_id = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    access_token_expires_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    token_updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    token_scopes = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    api_key = table.Column<byte[]>(type: "BLOB", nullable: true),
                    athlete_name = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    is_valid = table.Column<bool>(type: "INTEGER", nullable: false),
                    consecutive_error_count = table.Column<int>(type: "INTEGER", nullable: false),
                    last_error_type = table.Column<string>(type: "TEXT", maxLength: 32, nullable: true),
                    last_error_message = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    last_error_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    last_validated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    row_version = table.Column<long>(type: "INTEGER", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // With no unique index on any other column, the id is the only thing that
                    // stops duplicate connection rows.
                    table.PrimaryKey("PK_provider_connections", x => x.id);
                });

            // The widest table. Only id, date, sport, duration_minutes, rpe, source, is_confirmed,
            // row_version, created_at, updated_at and fit_row_version are required; every metric,
            // FIT-import, feedback and planning column is nullable, so a row can exist with just
            // those eleven. Measurements are float REAL columns. Zone and stream data
            // (power_zones, heart_rate_zones, cadence_data, speed_data, power_data) and
            // feedback_payload are unbounded TEXT. local_start_time and utc_start_time are
            // DateTime, so no offset is stored with them; the zone goes in the separate timezone
            // column. bike_id and bike_setup_id have indexes but no foreign keys.
            migrationBuilder.CreateTable(
                name: "training_sessions",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false),
                    date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    sport = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    duration_minutes = table.Column<int>(type: "INTEGER", nullable: false),
                    rpe = table.Column<int>(type: "INTEGER", nullable: false),
                    avg_hr = table.Column<float>(type: "REAL", nullable: true),
                    max_hr = table.Column<float>(type: "REAL", nullable: true),
                    notes = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    source = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    source_id = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    distance_meters = table.Column<float>(type: "REAL", nullable: true),
                    speed_kmh = table.Column<float>(type: "REAL", nullable: true),
                    elevation_meters = table.Column<float>(type: "REAL", nullable: true),
                    calories = table.Column<float>(type: "REAL", nullable: true),
                    local_start_time = table.Column<DateTime>(type: "TEXT", nullable: true),
                    utc_start_time = table.Column<DateTime>(type: "TEXT", nullable: true),
                    timezone = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    avg_pace = table.Column<float>(type: "REAL", nullable: true),
                    max_speed_kmh = table.Column<float>(type: "REAL", nullable: true),
                    training_stress_score = table.Column<float>(type: "REAL", nullable: true),
                    tss_source = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    normalized_power = table.Column<float>(type: "REAL", nullable: true),
                    intensity_factor = table.Column<float>(type: "REAL", nullable: true),
                    variability_index = table.Column<float>(type: "REAL", nullable: true),
                    avg_power = table.Column<float>(type: "REAL", nullable: true),
                    max_power = table.Column<float>(type: "REAL", nullable: true),
                    weighted_average_power = table.Column<float>(type: "REAL", nullable: true),
                    weighted_average_power_source = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    kilojoules = table.Column<float>(type: "REAL", nullable: true),
                    power_zones = table.Column<string>(type: "TEXT", nullable: true),
                    heart_rate_zones = table.Column<string>(type: "TEXT", nullable: true),
                    hr_above_threshold_percent = table.Column<float>(type: "REAL", nullable: true),
                    estimated_ftp = table.Column<float>(type: "REAL", nullable: true),
                    estimated_max_hr = table.Column<float>(type: "REAL", nullable: true),
                    estimated_vo2_max = table.Column<float>(type: "REAL", nullable: true),
                    suffer_score = table.Column<float>(type: "REAL", nullable: true),
                    start_lat = table.Column<float>(type: "REAL", nullable: true),
                    start_lng = table.Column<float>(type: "REAL", nullable: true),
                    athlete_id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true),
                    workout_name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    timer_time_seconds = table.Column<int>(type: "INTEGER", nullable: true),
                    cadence_data = table.Column<string>(type: "TEXT", nullable: true),
                    speed_data = table.Column<string>(type: "TEXT", nullable: true),
                    power_data = table.Column<string>(type: "TEXT", nullable: true),
                    garmin_activity_id = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    day_notes = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    is_confirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    confirmed_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    user_edited_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    row_version = table.Column<long>(type: "INTEGER", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    source_archive_id = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    source_archive_display_name = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    source_archive_sha256 = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    source_fit_file_name = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    source_fit_file_sha256 = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    bike_id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true),
                    bike_setup_id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true),
                    training_phase = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    session_type = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    target_tss_override = table.Column<float>(type: "REAL", nullable: true),
                    target_daily_duration_min = table.Column<int>(type: "INTEGER", nullable: true),
                    target_daily_duration_max = table.Column<int>(type: "INTEGER", nullable: true),
                    target_daily_tss_min = table.Column<float>(type: "REAL", nullable: true),
                    target_daily_tss_max = table.Column<float>(type: "REAL", nullable: true),
                    source_feedback_id = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    feedback_status = table.Column<string>(type: "TEXT", maxLength: 32, nullable: true),
                    feedback_payload = table.Column<string>(type: "TEXT", nullable: true),
                    message_markup = table.Column<string>(type: "TEXT", nullable: true),
                    my_rating = table.Column<int>(type: "INTEGER", nullable: true),
                    fit_import_status = table.Column<string>(type: "TEXT", maxLength: 32, nullable: true),
                    fit_file_name = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    fit_file_sha256 = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    fit_import_request_id = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    fit_matched_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    fit_completed_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    fit_error_message = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    fit_row_version = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // benchmarks references this key with a restricting foreign key. A session
                    // cannot be deleted while any benchmark still points at it.
                    table.PrimaryKey("PK_training_sessions", x => x.id);
                });

            // A benchmark can point at a training session through training_session_id, and it owns
            // the rows in power_curve_points. sport_id and source_fit_link_id are plain strings
            // with no foreign key. ftp_watts is a decimal stored as TEXT.
            migrationBuilder.CreateTable(
                name: "benchmarks",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false),
                    benchmark_date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    sport = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    benchmark_type = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    ftp_watts = table.Column<decimal>(type: "TEXT", nullable: true),
                    setup_snapshot = table.Column<string>(type: "TEXT", nullable: true),
                    terrain_surface_type = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    notes = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    schema_version = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    row_version = table.Column<long>(type: "INTEGER", nullable: false),
                    created_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    updated_at = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    sport_id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true),
                    training_session_id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true),
                    source_fit_link_id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true)
                },
                constraints: table =>
                {
                    // power_curve_points.benchmark_id refers to this key, so deleting a benchmark
                    // also removes all of its points.
                    table.PrimaryKey("PK_benchmarks", x => x.id);
                    // Restrict makes the database refuse to delete a training session while any
                    // benchmark refers to it. The benchmarks must be deleted or unlinked first.
                    // Because training_session_id is nullable, a benchmark does not need a session
                    // at all.
                    table.ForeignKey(
                        name: "FK_benchmarks_training_sessions_training_session_id",
                        column: x => x.training_session_id,
                        principalTable: "training_sessions",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Stores points of a power curve; each point pairs duration_seconds with an integer
            // watts value and a metric_type label. Every column is required, so a point cannot
            // exist without a benchmark.
            migrationBuilder.CreateTable(
                name: "power_curve_points",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false),
                    benchmark_id = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false),
                    duration_seconds = table.Column<int>(type: "INTEGER", nullable: false),
                    watts = table.Column<int>(type: "INTEGER", nullable: false),
                    metric_type = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false)
                },
                constraints: table =>
                {
                    // Points have their own ids, so nothing stops two points with the same
                    // benchmark, duration and metric type.
                    table.PrimaryKey("PK_power_curve_points", x => x.id);
                    // Cascade means that deleting a benchmark deletes all of its points in the
                    // same statement. The benchmark_id index created further down lets that
                    // delete, and reads of one benchmark's points, avoid scanning the whole table.
                    table.ForeignKey(
                        name: "FK_power_curve_points_benchmarks_benchmark_id",
                        column: x => x.benchmark_id,
                        principalTable: "benchmarks",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            {
                // Seeds the single fit_sync_states row with key "SINGLETON", both counters at zero
                // and every nullable column null. The five arrays are parallel: the entries at
                // each position describe one column. For example, the fifth entries pair
                // total_failed with INTEGER, no max length, not fixed length, and value 0. The
                // columns are listed alphabetically, not in table order, so every array must
                // follow this order. updated_at is a fixed timestamp with a zero offset. Because
                // the row is inserted here, the application can update it without creating it
                // first.
                migrationBuilder.InsertData(
                    table: "fit_sync_states",
                    columns: new[]
                    {
                        "id",
                        "last_discovered_utc",
                        "last_error",
                        "last_scan_utc",
                        "total_failed",
                        "total_processed",
                        "updated_at"
                    },
                    columnTypes: new[]
                    {
                        "TEXT",
                        "TEXT",
                        "TEXT",
                        "TEXT",
                        "INTEGER",
                        "INTEGER",
                        "TEXT"
                    },
                    maxLengths: new int?[7]
                    {
                        1,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null
                    },
                    fixedLengths: new bool[7]
                    {
                        false,
                        false,
                        false,
                        false,
                        false,
                        false,
                        false
                    },
                    values: new object[]
                    {
                        "SINGLETON",
                        null,
                        null,
                        null,
                        0,
                        0,
                        new DateTimeOffset(new DateTime(2026, 6, 21, 20, 39, 32, 345, DateTimeKind.Unspecified).AddTicks(6836), new TimeSpan(0, 0, 0, 0, 0))
                    });
            }

            // Composite index that serves queries filtering on bike_id together with is_active,
            // for example finding a bike's active setup. It does not stop a bike from having more
            // than one active setup.
            migrationBuilder.CreateIndex(
                name: "idx_bike_setups_active",
                table: "bike_setups",
                columns: new[] { "bike_id", "is_active" });

            // Single-column index on bike_id for listing every setup of a bike.
            migrationBuilder.CreateIndex(
                name: "idx_bike_setups_bike",
                table: "bike_setups",
                column: "bike_id");

            // Indexes source_fit_link_id even though it has no foreign key, so lookups by that id
            // avoid a full scan.
            migrationBuilder.CreateIndex(
                name: "idx_benchmarks_source_fit_link",
                table: "benchmarks",
                column: "source_fit_link_id");

            // Speeds up finding a session's benchmarks. SQLite does not index foreign key columns
            // automatically, and the restrict check on a session delete also searches this column.
            migrationBuilder.CreateIndex(
                name: "idx_benchmarks_training_session",
                table: "benchmarks",
                column: "training_session_id");

            // Unique index: inserting a second import with the same request_id fails with a
            // constraint error. A repeated request must therefore be detected and reused rather
            // than inserted again.
            migrationBuilder.CreateIndex(
                name: "idx_historical_imports_source_token",
                table: "historical_imports",
                column: "request_id",
                unique: true);

            // Supports the cascade delete from benchmarks and reading one benchmark's points.
            migrationBuilder.CreateIndex(
                name: "idx_points_benchmark",
                table: "power_curve_points",
                column: "benchmark_id");

            // Non-unique, so several sessions can share one archive hash; it only speeds up
            // finding sessions by source_archive_sha256.
            migrationBuilder.CreateIndex(
                name: "idx_sessions_archive_sha",
                table: "training_sessions",
                column: "source_archive_sha256");

            // Partial index: rows with a null athlete_id are left out. SQLite uses a partial index
            // only when the query's WHERE clause implies athlete_id IS NOT NULL, which an equality
            // test on athlete_id does. With date second, one athlete's sessions can be read in
            // date order or by date range.
            migrationBuilder.CreateIndex(
                name: "idx_sessions_athlete_date",
                table: "training_sessions",
                columns: new[] { "athlete_id", "date" },
                filter: "athlete_id IS NOT NULL");

            // Plain index on bike_id; there is no foreign key, so it only helps lookups.
            migrationBuilder.CreateIndex(
                name: "idx_sessions_bike",
                table: "training_sessions",
                column: "bike_id");

            // Plain index on bike_setup_id, also without a foreign key to bike_setups.
            migrationBuilder.CreateIndex(
                name: "idx_sessions_bike_setup",
                table: "training_sessions",
                column: "bike_setup_id");

            // Index on date alone, for date-range queries that do not filter by athlete.
            migrationBuilder.CreateIndex(
                name: "idx_sessions_date",
                table: "training_sessions",
                column: "date");

            // Partial index that covers only sessions with a fit_import_status. Queries must
            // filter on a non-null status for SQLite to use it. With date first, it serves
            // date-range scans that also look at FIT import status.
            migrationBuilder.CreateIndex(
                name: "idx_sessions_fit_status",
                table: "training_sessions",
                columns: new[] { "date", "fit_import_status" },
                filter: "fit_import_status IS NOT NULL");

            // Composite and not unique: the same source and source_id can appear more than once.
            // Because source leads, the index also serves queries on source alone.
            migrationBuilder.CreateIndex(
                name: "idx_sessions_source_id",
                table: "training_sessions",
                columns: new[] { "source", "source_id" });

            // Unique, but SQLite treats NULLs as distinct in unique indexes, so any number of
            // sessions can have no source_feedback_id. Only a repeated non-null id is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_training_sessions_source_feedback_id",
                table: "training_sessions",
                column: "source_feedback_id",
                unique: true);
        }
    }
}
